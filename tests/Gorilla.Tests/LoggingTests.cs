using System;
using UXDivers.Gorilla;
using Xunit;

namespace Gorilla.Tests
{
    public class LoggingTests
    {
        // G11: the in-memory log keeps the messages at or above the level, formatted.
        [Fact]
        public void LogToMemoryKeepsMessagesAtTheLevel()
        {
            var level = Logger.LogLevel;
            try
            {
                Logger.LogLevel = LogLevel.Info;
                LogToMemory.Start();

                Logger.LogVerbose("hidden {0}", 1);
                Logger.LogInfo("Boot {0}", 2);
                Logger.LogError(new InvalidOperationException("bad"), "Failed");

                // Other parts of the player may log meanwhile: look for this test's messages only.
                Assert.DoesNotContain(LogToMemory.Entries, e => e.Contains("hidden 1"));
                Assert.Contains(LogToMemory.Entries, e => e.Contains("[Info] Boot 2. "));
                Assert.Contains(LogToMemory.Entries, e => e.Contains("[Error] Failed. bad"));
            }
            finally
            {
                LogToMemory.Stop();
                LogToMemory.Clear();
                Logger.LogLevel = level;
            }
        }
    }
}
