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

                Assert.Equal(2, LogToMemory.Entries.Count);
                Assert.Contains("[Info] Boot 2. ", LogToMemory.Entries[0]);
                Assert.Contains("[Error] Failed. bad", LogToMemory.Entries[1]);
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
