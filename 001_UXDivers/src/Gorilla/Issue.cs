/*
 * An error or warning reported by the server or raised by the player while processing a target.
 * The ids and the server start time are stamped from the payload that carried the issue, so
 * cleanup can age it out; they take no part in equality, so the same issue reported again is
 * recognised by List<Issue>.Contains.
 */
using System;

namespace UXDivers.Gorilla
{
    /// <summary>
    /// An error or warning of the current target.
    /// </summary>
    public class Issue
    {
        public string summary { get; set; }

        public string message { get; set; }

        /// <summary>
        /// What the issue is about (Xaml, Data, Gral).
        /// </summary>
        public string area { get; set; }

        /// <summary>
        /// Where the issue was found (Req, Sol, Ser, Player).
        /// </summary>
        public string scope { get; set; }

        public int targetId { get; set; }

        public int sampleDataId { get; set; }

        public long serverStartTime { get; set; }

        /// <summary>
        /// The file and place of the issue; null when it is not tied to a file.
        /// </summary>
        public Position position { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as Issue;
            if (other == null)
                return false;
            return summary == other.summary && message == other.message && area == other.area && scope == other.scope && Equals(position, other.position);
        }

        public override int GetHashCode()
        {
            return (summary ?? string.Empty).GetHashCode() ^ (message ?? string.Empty).GetHashCode() ^ (scope ?? string.Empty).GetHashCode();
        }
    }

    /// <summary>
    /// A place in a file; line and column start at 1, 0 when unknown.
    /// </summary>
    public class Position
    {
        public string file { get; set; }

        public int line { get; set; }

        public int column { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as Position;
            return other != null && file == other.file && line == other.line && column == other.column;
        }

        public override int GetHashCode()
        {
            return (file ?? string.Empty).GetHashCode() ^ line ^ (column << 16);
        }
    }
}
