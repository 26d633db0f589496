/*
 * Assembly metadata exchanged with the server in the handshake: the versions of an assembly whose
 * types the server already knows, and the player's own assemblies with their versions.
 */
using System;

namespace UXDivers.Gorilla
{
    /// <summary>
    /// A version: the release, for Forms the pre-release versions sharing its signature, and
    /// whether the detection was exact.
    /// </summary>
    public class GVersion
    {
        public GVersion()
        {
        }

        public GVersion(Version version)
        {
            this.version = version.ToString();
        }

        public GVersion(string version, string[] preReleases, bool isCore)
        {
            this.version = version;
            this.preReleases = preReleases;
            this.isCore = isCore;
        }

        public string version { get; set; }

        public string[] preReleases { get; set; }

        public bool isCore { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as GVersion;
            return other != null && version == other.version;
        }

        public override int GetHashCode()
        {
            return (version ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return version;
        }
    }

    /// <summary>
    /// An assembly of the player: simple name, version and full name.
    /// </summary>
    public class GAssembly
    {
        public GAssembly()
        {
        }

        public GAssembly(string name, GVersion version, string fullName)
        {
            this.name = name;
            this.version = version;
            this.fullName = fullName;
        }

        public string name { get; set; }

        public GVersion version { get; set; }

        public string fullName { get; set; }
    }

    /// <summary>
    /// An assembly whose types the server knows, in the versions listed.
    /// </summary>
    public class GAssemblySupport
    {
        public string name { get; set; }

        public GVersion[] versions { get; set; }

        public bool HasVersion(GVersion version)
        {
            if (versions != null)
            {
                foreach (var known in versions)
                {
                    if (known != null && known.Equals(version))
                        return true;
                }
            }
            return false;
        }
    }
}
