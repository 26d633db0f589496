/*
 * Checks how the Forms core assembly is described: the JSON that the inspector builds, and the
 * version the detector guesses from counts.
 */
using Newtonsoft.Json.Linq;
using UXDivers.Gorilla;
using Xunit;

namespace Gorilla.Tests
{
    public class AssemblyMetadataTests
    {
        // G5: the handshake answer for the Forms core, built as Coordinator.ProcessKnownAssembly does.
        [Fact]
        public void FormsAssemblyIsDescribedWithItsTypesAndADetectedVersion()
        {
            // The same state goes into ExtractAssembly and is then asked for the version, so the
            // version is read only after extraction.
            var state = new InspectorState(true, FormsFacts.IsFromsImagePropertyHeuristic, FormsFacts.GetRestriction);

            var json = JObject.Parse(AssemblyInspector.ExtractAssembly(FormsFacts.CoreAssembly, state, true));
            var formsVersion = state.GetFormsVersion(out bool exact);

            Assert.Contains(json["types"], t => t.ToString().Contains("ContentPage"));
            Assert.NotNull(json["namespaces"]);
            Assert.NotEmpty(formsVersion);
            Assert.False(exact);
        }

        [Fact]
        public void VersionDetectorMatchesAllCountsOrFallsBackToTheLastRowWithTheTypeCount()
        {
            var exactVersions = FormsVersionDetector.GetFormsVersion(227, 465, 2134, 1966, 9833, out bool exact);
            // Same first count, the other four set to 1: no exact match, and the first entry
            // returned is expected to be 1.5.0.6396-pre1.
            var approximate = FormsVersionDetector.GetFormsVersion(227, 1, 1, 1, 1, out bool approximateExact);

            Assert.True(exact);
            Assert.Contains("1.4.3.6364-pre3", exactVersions);
            Assert.False(approximateExact);
            Assert.Equal("1.5.0.6396-pre1", approximate[0]);
        }
    }
}
