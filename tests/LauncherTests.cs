using System.Net.Sockets;
using Torritix.Services.Ph.Ome.PhomeLauncher;
using Xunit;

namespace Torritix.Services.Ph.Ome.PhomeLauncher.Tests
{
    public class LauncherTests
    {
        [Fact]
        public void GetIPv4AddressGivesAnIPv4Address()
        {
            Assert.Equal(AddressFamily.InterNetwork, Program.GetIPv4Address().AddressFamily);
        }
    }
}
