using Xunit;

namespace ChordGame.Tests
{
    public class JobSmokeTests
    {
        [Fact]
        public void StartMenuLoads()
        {
            using var game = new Game();
            Assert.NotNull(Game.Find<MenuController>());
        }
    }
}
