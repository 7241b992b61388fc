using Android;
using Android.Content;
using static PellaTra.Logic.SharedLogic;

namespace PellaTra
{
    public static class AlleriaConstants
    {
        public const string AUDIT_DEFAULT_GROUP_NAME = "Ungrouped";
        public const char AUDIT_DELIMITER = '|';

        public const string FAILURE_MSG_REG_DENIED = "registration denied";
        // Privacy Policy
        public const string URL_PRIVACY_POLICY = "https://www.mobile-app.example/MobilePrivacyPolicy.aspx";

        public const string TEXT_UNSPECIFIED = "(unspecified)";

        // Constants used when requesting photo files
        public const int REQUEST_CODE_TAKE_PHOTO = 0;
        public const int REQUEST_CODE_SELECT_PHOTO = 1;
        
        // Constants used when sending photo without specified task
        public const string BROADCAST_DISCARD_PHOTO = "com.lantalor.dorvibex.discardphoto";

        // Kiosk constants

        public const int KIOSK_UNLOCK_DEFAULT_LOCK_DURATION_MINUTES = 5;
    }
}
