using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartLoadsIntoTheMenu()
        {
            Harness.Start();
            Assert.StartsWith("scene: MainSence", Harness.Run("show"));
        }
    }
}
