using System.Net;
using System.Net.Sockets;
using Cyvovo.Novapoint.Service.Streaming;
using Xunit;

namespace Cyvovo.Novapoint.Service.Tests
{
    public class StreamHelperTests
    {
        [Fact]
        public void Placeholder() { Assert.True(true); }
    }
}
