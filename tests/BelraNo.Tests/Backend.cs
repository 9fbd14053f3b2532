using MarvinApi.Auth;
using MarvinApi.Data;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelraNo.Tests;

/// <summary>The backend stand-in hosted in memory, with clients that carry a user's bearer token.</summary>
public class Backend : WebApplicationFactory<global::Program>
{
    public Store Store => Services.GetRequiredService<Store>();

    public HttpClient ClientFor(int userId, params DelegatingHandler[] handlers)
    {
        var client = CreateDefaultClient(new Uri("http://localhost/api/"), handlers);
        client.DefaultRequestHeaders.Authorization = new("Bearer", Tokens.CreateAccessToken(Store.Users.First(u => u.Id == userId)));
        return client;
    }
}

public class CountingHandler : DelegatingHandler
{
    public int Count;

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
    {
        Interlocked.Increment(ref Count);
        return base.SendAsync(request, token);
    }
}
