/*
 * Holds the fixed strings used to tag analytics events, grouped into three nested static classes:
 * action codes in upper snake case, category codes, and human-readable labels describing when each
 * event fires. Callers combine one constant from each group themselves, and nothing here links an
 * action to its category or label, so the pairing lives at the call site. Every member is a const
 * string, so its value is copied into each referencing assembly at build time, and a changed value
 * only takes effect once those callers are rebuilt.
 */
namespace Lightning.MAUI.Core.Helpers
{
    /// <summary>
    /// Static and never instantiated; the nested classes act purely as naming scopes, so references
    /// read as AnalyticsHelper.AAction.LoginAttempt and similar.
    /// </summary>
    public static class AnalyticsHelper
    {
        /// <summary>
        /// Action codes identify the event itself; the string value, not the constant name, is what
        /// callers pass along, so renaming a constant is harmless while editing a value changes the
        /// emitted event name.
        /// </summary>
        public static class AAction
        {
            /// <summary>
            /// Application has no same-named label in ALabel.
            /// </summary>
            public const string Application = "APPLICATION";
            /// <summary>
            /// All five login codes have same-named labels in ALabel, so their descriptions can be
            /// found by matching constant names.
            /// </summary>
            public const string LoginAttempt = "LOGIN_ATTEMPT";
            public const string LoginSuccessful = "LOGIN_SUCCESSFUL";
            public const string LoginFailed = "LOGIN_FAILED";
            public const string LoginRejected = "LOGIN_REJECTED";
            public const string LoginSuccessOffline = "LOGIN_SUCCESS_OFFLINE";
            /// <summary>
            /// Location permission codes share the PERMISSION_ALLOW_LOCATION_ prefix, and the
            /// number in each ALERT code separates three alerts, each with an allowed and a denied
            /// value.
            /// </summary>
            public const string PermissionRequestOpened = "PERMISSION_ALLOW_LOCATION_POPUP_OPENED";
            public const string PermissionAlert1Allowed = "PERMISSION_ALLOW_LOCATION_ALERT1_ALLOWED";
            public const string PermissionAlert1Denied = "PERMISSION_ALLOW_LOCATION_ALERT1_DENIED";
            public const string PermissionAlert2Allowed = "PERMISSION_ALLOW_LOCATION_ALERT2_ALLOWED";
            public const string PermissionAlert2Denied = "PERMISSION_ALLOW_LOCATION_ALERT2_DENIED";
            public const string PermissionAlert3Allowed = "PERMISSION_ALLOW_LOCATION_ALERT3_ALLOWED";
            public const string PermissionAlert3Denied = "PERMISSION_ALLOW_LOCATION_ALERT3_DENIED";
            public const string PermissionSettingsOpen = "PERMISSION_ALLOW_LOCATION_OPEN_SETTINGS";
            /// <summary>
            /// Camera and storage each have a settings-opened code and a cancelled code, and all
            /// four are labelled in ALabel.
            /// </summary>
            public const string PermissionCameraSettings = "PERMISSION_ALLOW_CAMERA_SETTINGS";
            public const string PermissionCameraCancelled = "PERMISSION_ALLOW_CAMERA_CANCELLED";
            public const string PermissionStorageSettings = "PERMISSION_ALLOW_STORAGE_SETTINGS";
            public const string PermissionStorageCancelled = "PERMISSION_ALLOW_STORAGE_CANCELLED";
            /// <summary>
            /// Map codes mostly use a MAP_ prefix, but the legend pair uses MAPSCREEN_ and the two
            /// summary launch codes use CLAIM_SUMMARY_ with no map prefix, so filtering emitted
            /// strings by MAP_ will not catch all of them.
            /// </summary>
            public const string MapClaimSelection = "MAP_CLAIM_SELECTION";
            public const string MapLegendOpen = "MAPSCREEN_LEGEND_OPEN";
            public const string MapLegendClose = "MAPSCREEN_LEGEND_CLOSE";
            public const string MapClaimSummaryDirections = "MAP_CLAIM_SUMMARY_DIRECTIONS";
            public const string MapClaimSummaryFail = "MAP_CLAIM_SUMMARY_FAIL";
            public const string MapClaimSummaryLoad = "MAP_CLAIM_SUMMARY_LOAD";
            public const string MapClaimsSummaryEmailLaunch = "CLAIM_SUMMARY_EMAIL_LAUNCH";
            public const string MapClaimsSummaryPhoneLaunch = "CLAIM_SUMMARY_PHONE_LAUNCH";
            public const string MapClaimsSummaryFieldReportIcon = "MAP_CLAIM_SUMMARY_FIELD_REPORT_ICON";
            /// <summary>
            /// Most details codes use the MAP_CLAIM_DETAILS_ prefix; DETAILS_CONTACT_SUCCESS and
            /// DETAILS_CONTACT_FAIL drop the MAP_CLAIM_ part.
            /// </summary>
            public const string DetailsLoad = "MAP_CLAIM_DETAILS_LOAD";
            public const string DetailsContactPhone = "MAP_CLAIM_DETAILS_PHONE";
            public const string DetailsContactEmail = "MAP_CLAIM_DETAILS_EMAIL";
            public const string DetailsContactSuccess = "DETAILS_CONTACT_SUCCESS";
            public const string DetailsContactFail = "DETAILS_CONTACT_FAIL";
            public const string DetailsDirections = "MAP_CLAIM_DETAILS_DIRECTIONS";
            public const string DetailsFieldReport = "MAP_CLAIM_DETAILS_FIELD_REPORT";
            public const string DetailsScopeNotes = "MAP_CLAIM_DETAILS_SCOPE_NOTES";
            public const string DetailsCamera = "MAP_CLAIM_DETAILS_CAMERA";
            /// <summary>
            /// Each claim date, first contact and inspection, has a book code and an edit code,
            /// giving four distinct values.
            /// </summary>
            public const string FirstContactDateBook = "FIRST_CONTACT_DATE_BOOK";
            public const string FirstContactDateEdit = "FIRST_CONTACT_DATE_EDIT";
            public const string InspectionDateBook = "INSPECTION_DATE_BOOK";
            public const string InspectionDateEdit = "INSPECTION_DATE_EDIT";
            /// <summary>
            /// Gallery codes use a PHOTO_GALLERY_ prefix except GALLERY_TO_FIELD_REPORT, and
            /// several values name something other than the constant, for example GalleryFromMenu
            /// is PHOTO_GALLERY_LOAD and GalleryAddAsset is PHOTO_GALLERY_ADD_SUBFOLDER.
            /// </summary>
            public const string GalleryToFieldReport = "GALLERY_TO_FIELD_REPORT";
            public const string GalleryFromMenu = "PHOTO_GALLERY_LOAD";
            public const string GalleryOpen = "PHOTO_GALLERY_OPEN_CLAIM";
            public const string GalleryAddAsset = "PHOTO_GALLERY_ADD_SUBFOLDER";
            public const string GalleryRenameAsset = "PHOTO_GALLERY_FOLDER_NAME_EDIT";
            public const string GalleryDeleteAsset = "PHOTO_GALLERY_DELETE";
            public const string GalleryUpdatePhotoName = "PHOTO_GALLERY_UPDATE_NAME";
            public const string GalleryUpdatePhotoCaption = "PHOTO_GALLERY_UPDATE_CAPTION";
            /// <summary>
            /// Together with GalleryToFieldReport above, FieldReportToGallery covers navigation in
            /// both directions between gallery and field report.
            /// </summary>
            public const string FieldReportSubmit = "FIELD_REPORT_SUBMIT";
            public const string FieldReportToGallery = "FIELD_REPORT_TO_GALLERY";
            public const string MyProfilePage = "MY_PROFILE_PAGE";
            public const string UpdatePasswordPage = "UPDATE_PASSWORD_PAGE";
            public const string TermsAndConditionsPage = "TERMS_AND_CONDITIONS_PAGE";
        }

        /// <summary>
        /// Eleven category codes in upper snake case; callers pick one to accompany each action
        /// code.
        /// </summary>
        public static class ACategory
        {
            public const string Login = "LOGIN";
            public const string Navigation = "NAVIGATION";
            public const string Permission = "PERMISSION";
            public const string Map = "MAP";
            public const string ClaimGallery = "CLAIM_GALLERY";
            public const string FieldReport = "FIELD_REPORT";
            public const string Photos = "PHOTOS";
            public const string Inspection = "INSPECTION";
            public const string Contact = "CONTACT";
            public const string MyProfile = "MY_PROFILE";
            public const string CISItems = "CIS_ITEMS";
        }

        /// <summary>
        /// Labels are free-text sentences describing when an event fires, matched to action codes
        /// only by constant name, so punctuation and casing vary between them.
        /// </summary>
        public static class ALabel
        {
            /// <summary>
            /// The three App labels are the only labels without a same-named action code.
            /// </summary>
            public const string AppLaunched = "Application has been launched";
            public const string AppInBackground = "Application is moving to background";
            public const string AppInForeground = "Application is moving to foreground";
            public const string LoginAttempt = "Login attempt sent just before application calls /auth/authenticate";
            public const string LoginSuccessful = "Successfully logged in via server";
            public const string LoginFailed = "User attempted to login, Internet is OK, but server API fails with error"; // (include error code in label)
            public const string LoginRejected = "Login rejected by server (i.e. wrong login/password)";
            public const string LoginSuccessOffline = "User logged in while offline";
            /// <summary>
            /// Only the first location alert has labels; the ALERT2 and ALERT3 codes have none.
            /// </summary>
            public const string PermissionRequestOpened = "Upon first login user is asked for permission for the app to use location services";
            public const string PermissionAlert1Allowed = "User allowed permission for app to use location services";
            public const string PermissionAlert1Denied = "User denied permission for app to use location services";
            public const string PermissionSettingsOpen = "User opened settings to enable location services after previously denying permission.";
            public const string PermissionCameraSettings = "User opened settings to enable camera permissions after previously denying permission.";
            public const string PermissionCameraCancelled = "User did not go to settings to re-enable camera permissions.";
            public const string PermissionStorageSettings = "User opened settings to enable storage permissions after previously denying permission.";
            public const string PermissionStorageCancelled = "User did not go to settings to re-enable storage permissions.";
            /// <summary>
            /// Map labels cover selection, the legend and the two summary launch codes; the summary
            /// directions, load, fail and field report icon codes are unlabelled.
            /// </summary>
            public const string MapClaimSelection = "Sent when a user taps a pin/claim on the map";
            public const string MapLegendOpen = "User opened map legend";
            public const string MapLegendClose = "User close map legend";
            public const string MapClaimsSummaryEmailLaunch = "When a user launches the phone from the Claim Summary view";
            public const string MapClaimsSummaryPhoneLaunch = "When a user launches email from the Claim Summary view";
            /// <summary>
            /// Details labels pair with the MAP_CLAIM_DETAILS_ codes; the contact success and fail
            /// codes have no label.
            /// </summary>
            public const string DetailsLoad = "When a user selects See More on the Claim Summary and the Details successfully load";
            public const string DetailsContactPhone = "When a user launches the phone from the Claim Details view";
            public const string DetailsContactEmail = "When a user launches email from the Claim Details view";
            public const string DetailsDirections = "When a user launched driving directions from the Claim Details view";
            public const string DetailsFieldReport = "When a user navigates to the Field Report";
            public const string DetailsScopeNotes = "When a user navigates to Scope Notes, outside of the Field Report";
            public const string DetailsCamera = "When a user launches the camera from Claim Details";
            /// <summary>
            /// This label and InspectionDateBook have identical text, as do the two Edit labels, so
            /// the label string alone cannot tell which date was booked or edited; only the action
            /// code does.
            /// </summary>
            public const string FirstContactDateBook = "When a user selects the Book It button on the Claim Details page";
            public const string FirstContactDateEdit = "When a user selects Edit on the Claim Details page";
            public const string InspectionDateBook = "When a user selects the Book It button on the Claim Details page";
            public const string InspectionDateEdit = "When a user selects Edit on the Claim Details page";
            /// <summary>
            /// Every gallery action code has a same-named label here, including the navigation to
            /// the field report.
            /// </summary>
            public const string GalleryToFieldReport = "When a user navigates to the Field Report from Claim Gallery";
            public const string GalleryFromMenu = "Send when user launches the photo gallery from the hamburger menu ";
            public const string GalleryOpen = "When the user navigates into the photo folder for a specific claim";
            public const string GalleryAddAsset = "When a user adds a new folder within a claim folder";
            public const string GalleryRenameAsset = "Use when a folder or subfolder is renamed. Should capture manual and system changes (e.g. when the claim is submitted)";
            public const string GalleryDeleteAsset = "When an individual photo is removed from the gallery";
            public const string GalleryUpdatePhotoName = "Send when a photo name is edited";
            public const string GalleryUpdatePhotoCaption = "Send when a photo caption is edited";
            /// <summary>
            /// Both field report actions are labelled; the profile, password update and terms page
            /// codes that follow them in AAction are not.
            /// </summary>
            public const string FieldReportSubmit = "When a user submits field report";
            public const string FieldReportToGallery = "When a user navigates to the Claim Gallery from Field Report";
        }
    }
}
