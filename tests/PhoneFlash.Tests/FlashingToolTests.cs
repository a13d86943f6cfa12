using System.IO;
using System.Threading.Tasks;
using PhoneFlash.Services;
using Xunit;

namespace PhoneFlash.Tests
{
    public class FlashingToolTests
    {
        [Fact]
        public async Task FlashDevice_SucceedsOnlyWithAnExistingScatterFile_AndDeletesIt()
        {
            string scatter = Path.GetTempFileName();

            Assert.True(await FlashingTool.FlashDevice(scatter, "COM3", true));
            Assert.False(File.Exists(scatter));

            Assert.False(await FlashingTool.FlashDevice(scatter, "COM3", true));
        }
    }
}
