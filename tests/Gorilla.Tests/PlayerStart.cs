using System;
using System.IO;
using System.Reflection;
using FormsHost;
using UXDivers.Gorilla;

namespace Gorilla.Tests
{
    /// <summary>
    /// Starts the player as a new process would: Preferences resolves the settings store that this
    /// start registers, not the one of an earlier start.
    /// </summary>
    static class PlayerStart
    {
        internal static string NewFolder(string prefix)
        {
            var folder = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static Screen StartPlayerIn(string appData, params string[] args)
        {
            typeof(Preferences).GetField("_SettingsInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return Player.Program.Start(args, appData);
        }

        internal static Screen StartPlayer(params string[] args)
        {
            return StartPlayerIn(NewFolder("gorilla-appdata-"), args);
        }
    }
}
