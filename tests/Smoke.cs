using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evritra.MCP.Tests
{
    public class Smoke
    {
        [Fact]
        public void Builds()
        {
            Assert.True(true);
        }
    }
}
