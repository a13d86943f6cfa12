/*
 * Checks that one warning reaches both LogUpdated and the log file with its level tag; removing
 * the handler in finally keeps it from catching other tests' lines.
 */
using System;
using System.IO;
using PhoneFlash.Utilities;
using Xunit;

namespace PhoneFlash.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void LoggedLine_ReachesLogFileAndLogUpdated()
        {
            string raised = null;
            Action<string> handler = line => raised = line;
            Logger.LogUpdated += handler;
            try
            {
                Logger.warn("device not found");
            }
            finally
            {
                Logger.LogUpdated -= handler;
            }

            Assert.Contains("[Warning] device not found", raised);
            Assert.Contains(raised, File.ReadAllText(Logger.logFile));
        }
    }
}
