/*
 * Reports whether Apple sign-in is available, gets a user's credential state, and signs in,
 * returning an AppleAccount.
 */
using System.Threading.Tasks;
using elvotor.Model;

namespace elvotor.Services
{
    public interface IAppleSignInService
    {
        bool IsAvailable { get; }
        Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId);
        Task<AppleAccount> SignInAsync();
    }
}
