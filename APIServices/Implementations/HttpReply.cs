using System.Net;
using System.Net.Http.Json;

namespace APIServices.Implementations;

/// <summary>
/// Reply handling shared by the XxxApi classes: each method makes one HTTP call and passes the
/// pending response to one of these. Bodies are JSON (web defaults); a string may also come as
/// text/plain.
/// </summary>
internal static class HttpReply
{
    /// <summary>2xx: the body. A refused call throws HttpRequestException.</summary>
    public static async Task<T> Json<T>(this Task<HttpResponseMessage> call)
    {
        using var response = await call;
        response.EnsureSuccessStatusCode();
        return await Body<T>(response);
    }

    /// <summary>2xx: the body. A refused call gives default (null, false, 0).</summary>
    public static async Task<T> JsonOrDefault<T>(this Task<HttpResponseMessage> call)
    {
        using var response = await call;
        return response.IsSuccessStatusCode ? await Body<T>(response) : default;
    }

    /// <summary>No result: a refused call throws HttpRequestException.</summary>
    public static async Task Check(this Task<HttpResponseMessage> call)
    {
        using var response = await call;
        response.EnsureSuccessStatusCode();
    }

    /// <summary>Whether the server accepted the call (2xx).</summary>
    public static async Task<bool> Accepted(this Task<HttpResponseMessage> call)
    {
        using var response = await call;
        return response.IsSuccessStatusCode;
    }

    /// <summary>The server's reply text whatever the status ("Success" or its refusal message).</summary>
    public static async Task<string> Reply(this Task<HttpResponseMessage> call)
    {
        using var response = await call;
        return await Text(response);
    }

    /// <summary>2xx: (true, null); otherwise (false, the server's reply text).</summary>
    public static async Task<(bool, string)> Allowed(this Task<HttpResponseMessage> call)
    {
        using var response = await call;
        return response.IsSuccessStatusCode ? (true, null) : (false, await Text(response));
    }

    private static async Task<T> Body<T>(HttpResponseMessage response) =>
        response.StatusCode == HttpStatusCode.NoContent || response.Content.Headers.ContentLength == 0 ? default
        : typeof(T) == typeof(string) ? (T)(object)await Text(response)
        : await response.Content.ReadFromJsonAsync<T>();

    private static async Task<string> Text(HttpResponseMessage response) =>
        response.Content.Headers.ContentType?.MediaType == "application/json"
            ? await response.Content.ReadFromJsonAsync<string>()
            : await response.Content.ReadAsStringAsync();
}
