using Xunit;

namespace DRAVEVIO.Robotics.Processes.Spot.Tests
{
    public class SpotSystemTests
    {
        [Fact]
        public void SampleSystemGetsReady()
        {
            SpotSystem system = TestSupport.NewSystem("sample");
            Assert.True(system.Ready);
            Assert.Equal(2, system.NoOfSpotTasks);
            system.Dispose();
        }
    }
}
