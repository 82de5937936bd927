/*
 * Holds constant values used across the app: an idle period in minutes, an hours value for hiding
 * accepted claims, a settings key, legal and support links, help desk contacts, a log file name, a
 * photo size value, app identity strings, a telemetry key and a default asset category id.
 */
namespace Lightning.MAUI.Core
{
    public static class AppConstants
    {
        public const int DEFAULT_IDLE_MINUTES = 20;
        public const int HOURS_TO_HIDE_ACCEPTED_CLAIM_AFTER = 24;
        /// <summary>
        /// The value is the same text as the constant's name, so it can serve as a lookup key.
        /// </summary>
        public const string LAST_CLAIMS_UPDATE_DATETIME = "LAST_CLAIMS_UPDATE_DATETIME";
        public const string TERMS_AND_CONDITIONS_URL = "https://www.claimsco.example/terms-conditions";
        public const string PRIVACY_POLICY_URL = "https://www.claimsco.example/global-privacy-policy";
        public const string CUSTOMER_SERVICE_URL = "https://support.claimsco.example/portal?id=sc_cat_item&sys_id=00000000000000000000000000000000";
        public const string HELP_DESK_EMAIL = "support@claimsco.example";
        public const string HELP_DESK_PHONE = "555-010-0100";
        public const string LOG_FILE = "log.txt";
        public const int NEW_PHOTO_SIZE = 3000000;
        public const string APP_ID = "com.claimsco.lightning.maui.app";
        public const string APP_NAME = "Lightning MAUI";
        
        public const string APPLICATION_INSIGHTS_INSTRUMENTATION_KEY = "00000000-0000-0000-0000-000000000000";
        
        /// <summary>
        /// The Guid is static readonly rather than const because C# cannot make a Guid a
        /// compile-time constant. It is parsed once, when the class is first used.
        /// </summary>
        public static readonly Guid DEFAULT_ASSET_CATEGORY_ID = Guid.Parse("f5a970eb-ce4d-40d5-9135-ca6b1919404f");
    }
}
