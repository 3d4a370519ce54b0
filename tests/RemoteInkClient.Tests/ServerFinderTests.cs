using System;
using System.IO;
using System.ServiceModel;
using LorlaVan.Client.RemoteInkClient;
using Xunit;

// The per-user settings folder is chosen through a process-wide environment variable, and every
// settings read creates it: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteInkClient.Tests
{
    public class ServerFinderTests
    {
        [Fact]
        public void ChainStartsWithTheCacheWhichGivesBackTheAddressItKept()
        {
            // The per-user settings file goes to a fresh folder (Mono reads it from XDG_CONFIG_HOME).
            string settings = Path.Combine(Path.GetTempPath(), "RemoteInkClient.Tests." + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", settings);
            // Settings from app.config: cache and DNS discovery on, no prompt.
            var factory = new ServerFinderFactory("example.invalid", IntPtr.Zero);
            var address = new EndpointAddress("net.tcp://inkserver:808/RemoteInk");

            IServerFinder chain = factory.GetFinderChain();
            Assert.IsType<CacheServerFinder>(chain);
            Assert.IsType<SrvServerFinder>(chain.Fallback);
            Assert.Null(chain.Fallback.Fallback);
            Assert.Null(chain.Find());

            factory.GetCache().Cache(address);
            Assert.Equal(address.Uri, factory.GetFinderChain().Find().Uri);

            factory.GetCache().Cache(null);
            Assert.Null(factory.GetFinderChain().Find());
            Directory.Delete(settings, true);
        }

        [Theory]
        [InlineData("::1", "net.tcp://[::1]:808/RemoteInk")]
        [InlineData("inkserver.example", "net.tcp://inkserver.example:808/RemoteInk")]
        public void EndpointAddressBracketsIPv6Hosts(string server, string expected)
        {
            EndpointAddress address = ServerFinderUtil.GetEndpointAddress(server, 808);

            Assert.Equal(new Uri(expected), address.Uri);
        }

        [Fact]
        public void CancelHistoryForgetsTheOldestBeyondTen()
        {
            var conferences = new object[11];
            for (int i = 0; i < conferences.Length; i++)
            {
                conferences[i] = new object();
                CancelHistory.Instance.Cancel(conferences[i]);
            }

            Assert.All(conferences, c => Assert.Equal(c != conferences[0], CancelHistory.Instance.Contains(c)));
        }
    }
}
