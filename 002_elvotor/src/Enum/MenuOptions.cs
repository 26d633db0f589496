/*
 * Holds the menu item captions as constants, and each value is the visible text itself, so
 * rewording a caption changes what every use of the constant sees.
 */
using System;

namespace elvotor.Enum
{
    public static class MenuOptions
    {
        public const string RestorePurchases = "Restore existing subscription";
        public const string Subscribe = "Subscribe";
        public const string InAppPurchase = "Get full access";
        public const string RestoreInAppPurchase = "Restore existing purchases";
        public const string Rate = "Review us";
        public const string LogIn = "Log In";
        public const string LogOut = "Log Out";
    }
}
