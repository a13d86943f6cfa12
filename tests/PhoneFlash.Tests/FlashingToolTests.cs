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

            Task<bool> flash = FlashingTool.FlashDevice(scatter, "COM3", true);
            // The caller is handed the task while the tool still runs, not held for the whole flash.
            Assert.False(flash.IsCompleted);
            Assert.True(await flash);
            Assert.False(File.Exists(scatter));

            Assert.False(await FlashingTool.FlashDevice(scatter, "COM3", true));
        }
    }
}
