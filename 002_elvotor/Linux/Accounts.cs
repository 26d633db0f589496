// Stand-in of the sign-in backend behind FirebaseAuthenticator and AppleSignInService: accounts and the signed-in user in accounts.json in the app-data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using FormsHost;

namespace elvotor.Linux
{
    /// <summary>
    /// One user: the email and password, the uid and token made at creation, and the Google subject
    /// or Apple user id when one of those providers created the account.
    /// </summary>
    public class Account
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string Uid { get; set; }
        public string Token { get; set; }
        public string GoogleId { get; set; }
        public string AppleUserId { get; set; }
        public bool AppleRevoked { get; set; }
    }

    public class Accounts
    {
        /// <summary>
        /// All accounts, the uid of the signed-in one (null when nobody is signed in) and the
        /// installation's messaging token are serialized together into one JSON file.
        /// </summary>
        public List<Account> List { get; set; } = new List<Account>();
        public string SignedInUid { get; set; }
        public string FcmToken { get; set; }

        static string FilePath => Path.Combine(Host.AppData, "accounts.json");

        public static Accounts Load()
        {
            // A missing file gives an empty set. Each call reads the file anew, so a change
            // reaches disk only when that same instance is saved.
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<Accounts>(File.ReadAllText(FilePath)) : new Accounts();
        }

        public void Save()
        {
            // Rewrites the whole file from this instance.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// JsonIgnore keeps this derived value out of the file. It is null when no uid is signed in
        /// or the uid matches no account.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public Account SignedIn => List.FirstOrDefault(a => a.Uid == SignedInUid);

        /// <summary>
        /// Emails are matched case-insensitively, and the first match wins.
        /// </summary>
        public Account ByEmail(string email) => List.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));

        public Account Add(string email)
        {
            // The password and provider ids are left to the caller to set.
            var account = new Account { Email = email, Uid = NewId(), Token = NewId() };
            List.Add(account);
            return account;
        }

        /// <summary>
        /// 14 bytes from a cryptographic generator, written as 28 lower-case hex characters.
        /// </summary>
        public static string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(14)).ToLowerInvariant();
    }
}
