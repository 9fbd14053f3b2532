/*
 * Hosts the backend's Program in memory through WebApplicationFactory and hands out HttpClients
 * that send a bearer token for a chosen stored user. Tests drive the backend over HTTP through
 * ClientFor and NewUser and check its state directly through Store, the host's singleton. NewUser
 * goes through the client library's UserApi and OrganizationApi rather than raw requests. The
 * assembly attribute makes all test classes run one after another.
 */
using APIServices.Implementations;
using APIServices.Models;
using Marvin.Models.Constants;
using Marvin.Models.Dtos;
using Marvin.Models.InputModels;
using MarvinApi.Auth;
using MarvinApi.Data;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelraNo.Tests;

/// <summary>The backend stand-in hosted in memory, with clients that carry a user's bearer token.</summary>
public class Backend : WebApplicationFactory<global::Program>
{
    /// <summary>
    /// The same singleton the endpoints lock and change, so tests can read what a request stored.
    /// </summary>
    public Store Store => Services.GetRequiredService<Store>();

    public HttpClient ClientFor(int userId, params DelegatingHandler[] handlers)
    {
        // The trailing slash matters: relative paths such as users resolve under /api/. Extra
        // handlers run before the request reaches the in-memory server.
        var client = CreateDefaultClient(new Uri("http://localhost/api/"), handlers);
        // First throws when no stored user has this id, so only existing users can get a client;
        // the token is made once, so the client keeps this identity.
        client.DefaultRequestHeaders.Authorization = new("Bearer", Tokens.CreateAccessToken(Store.Users.First(u => u.Id == userId)));
        return client;
    }

    /// <summary>A user of organization 1 made as the program makes one (AddUser, then the membership).</summary>
    public async Task<UserInfoDto> NewUser(string email, UserRole role, bool accessOpen = false)
    {
        // The display name is the part before the @, so router@localhost becomes router.
        var user = await new UserApi(ClientFor(1)).AddUser(new RegisterParameters { Email = email, DisplayName = email.Split('@')[0], UserRole = role, AccessOpen = accessOpen });
        await new OrganizationApi(ClientFor(1)).AddOrganizationUser(1, user.UserID, new OrganizationUserInputModel { UserId = user.UserID, OrganizationId = 1, CreatorId = 1 });
        return user;
    }
}

/// <summary>
/// Passed to ClientFor to count the requests a client sends; Interlocked keeps the count right when
/// requests run concurrently.
/// </summary>
public class CountingHandler : DelegatingHandler
{
    public int Count;

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
    {
        Interlocked.Increment(ref Count);
        return base.SendAsync(request, token);
    }
}
