using System.Security.Cryptography;

namespace elvotor.Model
{
    public enum AppleSignInCredentialState
    {
        // The Apple ID credential is valid..
        Authorized,

        // Apple ID Credential revoked, handle unlink.
        Revoked,

        // No credential was found, show the user the sign-in UI.
        NotFound,

        // Unknown state.
        Unknown,
    }
}
