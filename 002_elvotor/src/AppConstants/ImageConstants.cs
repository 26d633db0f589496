/*
 * File names of the three chat icons, the medical, save and search icons, and the chatbot
 * onboarding background. The third chat icon is a PNG, while the other icons are GIFs.
 */
namespace elvotor.AppConstants
{
    public static class ImageConstants
    {
        public const string ChatIcon = "chat_icon.gif";
        public const string Chat2Icon = "chat2_icon.gif";
        public const string Chat3Icon = "chat3_icon.png";
        public const string MedicalIcon = "medical_icon.gif";
        public const string SaveIcon = "save_icon.gif";
        public const string SearchIcon = "search_icon.gif";
        public const string ChatbotOnboardingBackgroundImage = "chatbot_onboarding_background.png";
    }
}
