using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using PhoneFlash.Import;
using PhoneFlash.Services;
using PhoneFlash.Utilities;
using PhoneFlashServer;
using Xunit;

namespace PhoneFlash.Tests
{
    /// <summary>
    /// Starts the site's stand-in on 127.0.0.1 and points the program at it before the services
    /// are first used (their addresses are read once).
    /// </summary>
    public class SiteFixture : IAsyncLifetime
    {
        public Site Site { get; } = new Site(Path.Combine(AppContext.BaseDirectory, "data"));
        private WebApplication _app;

        public async Task InitializeAsync()
        {
            // Port 0 lets the system pick a free port; the address actually bound is known only
            // after StartAsync.
            _app = Site.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await _app.StartAsync();
            // The first bound address has scheme, host and port and no trailing slash, the form
            // ServerAddress expects.
            Environment.SetEnvironmentVariable("PHONEFLASH_SERVER", _app.Urls.First());
        }

        public async Task DisposeAsync() => await _app.StopAsync();
    }

    /// <summary>
    /// Login, credits and firmware against the stand-in, through the program's services.
    /// </summary>
    public class SiteTests : IClassFixture<SiteFixture>
    {
        // The password of the stand-in's media/showf2.rar, as the README gives it for archive.key.
        private const string ArchivePassword = "stub-archive-pass";
        private readonly SiteFixture _fixture;

        public SiteTests(SiteFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task Login_GivesATokenForTheRightPassword_AndAMessageOtherwise()
        {
            AuthResult ok = await AuthService.LoginAsync("tester", "tester-pass");
            Assert.True(ok.Success);
            Assert.False(string.IsNullOrEmpty(ok.Token));

            AuthResult wrong = await AuthService.LoginAsync("tester", "wrong");
            Assert.False(wrong.Success);
            // For wrong credentials the program shows its own text in place of the site's, while
            // the empty-username case below passes the site's message through.
            Assert.Equal("שם משתמש או סיסמה שגויים", wrong.Message);

            AuthResult empty = await AuthService.LoginAsync("", "tester-pass");
            Assert.False(empty.Success);
            Assert.Equal("The username field is empty.", empty.Message);
        }

        [Fact]
        public async Task SuccessBurn_TakesACredit_AndCountsTheFlashForTheUserAndTheSite()
        {
            string token = (await AuthService.LoginAsync("tester", "tester-pass")).Token;
            _fixture.Site.GiveCredits("tester", 1);

            BurnCountResult burn = await BurnService.SuccessBurnAsync(token, Guid.NewGuid().ToString(), "PC-1");
            Assert.True(burn.Success);
            Assert.Equal(0, burn.Credits);
            // Both this user count and the site total below are 1 only because no other test in
            // the class completes a burn.
            Assert.Equal(1, burn.NewTotal);

            BurnCountResult total = await BurnService.GetTotalBurnsAsync();
            Assert.True(total.Success);
            Assert.Equal(1, total.NewTotal);
        }

        [Fact]
        public async Task SuccessBurn_FailsWithNoCreditLeft_OrAnUnknownToken()
        {
            string token = (await AuthService.LoginAsync("tester", "tester-pass")).Token;

            // The user's credits are 0 here whichever burn test runs first, since the other one
            // gives a single credit and spends it. The unknown token gets the site's expired-token
            // reply.
            Assert.False((await BurnService.SuccessBurnAsync(token, Guid.NewGuid().ToString(), "PC-1")).Success);
            Assert.False((await BurnService.SuccessBurnAsync("unknown-token", Guid.NewGuid().ToString(), "PC-1")).Success);
        }

        [Fact]
        public async Task Firmware_IsFetchedDownloadedAndUnpackedWithTheArchivePassword()
        {
            // The fetch looks the name up in the site's media list and gives the file's address,
            // or null when nothing matches.
            string fileUrl = await FileFetchService.FetchFileFromWordPressSite("showf2.rar", null);
            Assert.NotNull(fileUrl);

            string rarFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".rar");
            Assert.True(await new FileDownloadService().DownloadFileAsync(fileUrl, rarFilePath));
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "media", "showf2.rar")), File.ReadAllBytes(rarFilePath));

            string keyFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PhoneFlash", "archive.key");
            Directory.CreateDirectory(Path.GetDirectoryName(keyFile));
            // This overwrites the archive.key that SecureSecretStore reads from the user's
            // app-data folder.
            File.WriteAllText(keyFile, ArchivePassword);
            string extractDir = SecureTempFolder.Create();
            try
            {
                string scatter = FileExtractService.ExtractRarFile(rarFilePath, extractDir, SecureSecretStore.LoadPassword().AsSpan());
                Assert.Equal(Path.Combine(extractDir, "MT6765_Android_scatter.txt"), scatter);
                Assert.True(File.Exists(scatter));
            }
            finally
            {
                SecureTempFolder.Delete(extractDir);
            }
        }

        [Fact]
        public async Task Download_StoppedAtItsFirstProgressLine_GivesFalseAndLeavesNoFile()
        {
            string fileUrl = await FileFetchService.FetchFileFromWordPressSite("showf2.rar", null);
            string rarFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".rar");
            var downloadService = new FileDownloadService();
            Action<string> stopAtProgress = (line) =>
            {
                // The handler runs inside Logger's event, so the download is stopped from within
                // its own first progress line.
                if (line.Contains("Downloading:"))
                    downloadService.StopDownload();
            };
            Logger.LogUpdated += stopAtProgress;
            try
            {
                Assert.False(await downloadService.DownloadFileAsync(fileUrl, rarFilePath));
                // A stopped download must give false and leave no partial file behind.
                Assert.False(File.Exists(rarFilePath));
            }
            finally
            {
                Logger.LogUpdated -= stopAtProgress;
            }
        }

        [Fact]
        public async Task Firmware_UnknownNameOrWrongPassword_GivesNull()
        {
            Assert.Null(await FileFetchService.FetchFileFromWordPressSite("nosuchfirmware.rar", null));

            string archive = Path.Combine(AppContext.BaseDirectory, "data", "media", "showf2.rar");
            string extractDir = SecureTempFolder.Create();
            try
            {
                // A wrong password is expected to give null, not an exception.
                Assert.Null(FileExtractService.ExtractRarFile(archive, extractDir, "wrong-password".AsSpan()));
            }
            finally
            {
                SecureTempFolder.Delete(extractDir);
            }
        }
    }
}
