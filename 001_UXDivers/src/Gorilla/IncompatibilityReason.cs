/*
 * Enumerates three incompatibility reasons, pinning their numeric values to 0, 1 and 2.
 */
using System;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace UXDivers.Gorilla
{
    #region Io Utility Classes

    public enum IncompatibilityReason
    {
        Version = 0,
        Error = 1,
        Feature = 2
    }

    #endregion
}
