/*
 * Checks that three simultaneous first GetUserInfo calls on one UserInfoCache send a single
 * request through the counting handler and that every caller receives the same object.
 */
using APIServices.Implementations;

namespace BelraNo.Tests;

public class UserInfoCacheTests(Backend backend) : IClassFixture<Backend>
{
    [Fact]
    public async Task Concurrent_first_calls_share_one_request()
    {
        var counter = new CountingHandler();
        var cache = new UserInfoCache(backend.ClientFor(1, counter));

        var infos = await Task.WhenAll(cache.GetUserInfo(), cache.GetUserInfo(), cache.GetUserInfo());

        Assert.Equal(1, counter.Count);
        Assert.All(infos, i => Assert.Same(infos[0], i));
    }
}
