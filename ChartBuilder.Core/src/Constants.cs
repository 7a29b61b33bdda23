using System.Collections.Generic;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core
{
    public static class Constants
    {
        // double comparisons
        public const double EPSILON = 0.00001;

        public const string MINOR = "m";

        // windows
        public const float BACKGROUND_WINDOW_ALPHA = 0.66f;

        // charting
        public const float DEFAULT_SCROLLING_CHART_SCALE = 1.2f;
        public const float MINIMUM_PDF_ZOOM_SCALE = 1;
        public const float MAXIMUM_PDF_ZOOM_SCALE = 5;
        public static Dictionary<ChartFontSize, float> ChartFontScales { get; } = new Dictionary<ChartFontSize, float>()
        {
            { ChartFontSize.Standard, 1f},
            { ChartFontSize.Large, 1.25f},
            { ChartFontSize.ExtraLarge, 1.5f}
        };

        public static class LicenseKeys
        {
            public static string Syncfusion = "YOUR_SYNCFUSION_LICENSE_KEY";
        }

        public static class WebLinks
        {
            private const string TERMS_OF_SERVICE = "/terms/";
            private const string PRIVACY_POLICY = "/privacy/";
            private const string CLOUD_INFO = "/products/cloud/";
            private const string PRICING = "/pricing";
            private const string RMIX_PRICING = "/pricing?addProductsID=102&addOptions=1";
            private const string CONTENT_PRICING = "/pricing/?addProductsID=108&addOptions=1";
            private const string APP_PRICING = "/pricing?addProductsID=107&addOptions=1";
            private const string SPB_PRICING = "/pricing?addProductsID=116&addOptions=1";
            private const string CSL_PRICING = "/pricing?addProductsID=115";
            private const string MANAGE_SUBSCRIPTIONS = "/premium/subscriptions/";
            private const string STREAMING_LICENSE_INFO = "/products/churchStreamingLicense/";
            private const string CHART_PRO = "/products/chartPro";

            public const string WELRODEX_DOT_COM = "https://www.welrodex.com";
            public const string WELRODEX_BR = "https://www.welrodex.com.br";
            public const string WELRODEX_FR = "https://www.welrodexfr.com";
            public const string WELRODEX_SECUENCIAS = "https://www.es-site.example";
            public const string ACCOUNT_FORGOT_PASSWORD = "/forgot.aspx";
            public const string MANAGE_SUBSCRIPTIONS_IOS = "https://apps.apple.com/account/subscriptions";
            public const string MANAGE_SUBSCRIPTIONS_ANDROID = "https://play.google.com/store/account/subscriptions";
            public const string REHEARSAL_MIX_TRIAL = "https://www.welrodex.com/premium/subscriptions/rehearsalmix/?startTrial=1";
            public const string REHEARSAL_MIX_PRODUCT = "https://www.welrodex.com/pricing/?addProductsID=102&addOptions=1";

            public static string ResolveUserWebsiteLink(Account account)
            {
                var baseUrl = WELRODEX_DOT_COM;
                if (!System.Enum.TryParse(account?.SiteID.ToString(), out Site siteEnum)) siteEnum = Site.WelroDex;
                switch (siteEnum)
                {
                    case Site.Secuencias:
                        baseUrl = WELRODEX_SECUENCIAS;
                        break;
                    case Site.WelroDexBR:
                        baseUrl = WELRODEX_BR;
                        break;
                    case Site.WelroDexFR:
                        baseUrl = WELRODEX_FR;
                        break;
                }
                return baseUrl;
            }

            public static string ResolveUserSubscriptionWebLink(Account account, ChartBuilderSubscriptionType subscription) {
                var url = ResolveUserWebsiteLink(account);
                switch (subscription)
                {
                    case ChartBuilderSubscriptionType.ChartBuilderApp:
                        url += APP_PRICING;
                        break;
                    case ChartBuilderSubscriptionType.ChartPro:
                    case ChartBuilderSubscriptionType.DralalioContent:
                        url += CONTENT_PRICING;
                        break;
                    case ChartBuilderSubscriptionType.Individual:
                        url += SPB_PRICING;
                        break;
                    case ChartBuilderSubscriptionType.RehearsalMix:
                        url += RMIX_PRICING;
                        break;
                    case ChartBuilderSubscriptionType.ChurchStreamingLicense:
                        url += CSL_PRICING;
                        break;
                    default:
                        url += PRICING;
                        break;
                }
                return url;
            }

            public static string ResolveTermsWebLink(Account account)
            {
                var url = ResolveUserWebsiteLink(account);
                return $"{url}{TERMS_OF_SERVICE}";
            }

            public static string ResolveChartProWebLink(Account account)
            {
                var url = ResolveUserWebsiteLink(account);
                return $"{url}{CHART_PRO}";
            }

            public static string ResolvePrivacyWebLink(Account account)
            {
                var url = ResolveUserWebsiteLink(account);
                return $"{url}{PRIVACY_POLICY}";
            }

            public static string ResolveCloudInfoWebLink(Account account)
            {
                var url = ResolveUserWebsiteLink(account);
                return $"{url}{CLOUD_INFO}";
            }

            public static string ResolveManageSubscriptionsWebLink(Account account)
            {
                var url = ResolveUserWebsiteLink(account);
                return $"{url}{MANAGE_SUBSCRIPTIONS}";
            }

            public static string ResolveStreamingLicenseWebLink(Account account)
            {
                var url = ResolveUserWebsiteLink(account);
                return $"{url}{STREAMING_LICENSE_INFO}";
            }

            private static string ResolveHelpCenterLocale(string language)
            {
                switch(language)
                {
                    case LanguageAbbreviations.PORTUGUESE:
                        language = "pt-BR";
                        break;
                    case LanguageAbbreviations.ENGLISH:
                    case LanguageAbbreviations.SPANISH:
                    case LanguageAbbreviations.FRENCH:
                        break;
                    default:
                        language = LanguageAbbreviations.ENGLISH;
                        break;
                }
                return language;
            }
        }
        public static class AccountStorageKeys
        {
            public const string ACCOUNT_SERVICE_ID = "com.welrodex.chartbuilder";
            public const string DEVICE_IDENTIFIER_SERVICE_ID = "com.welrodex.chartbuilder.deviceid";
            public const string ACCOUNT_USER_NAME_KEY = "AccountUserNameKey";
            public const string ACCOUNT_FIRST_NAME_KEY = "AccountFirstNameKey";
            public const string ACCOUNT_LAST_NAME_KEY = "AccountLastNameKey";
            public const string ACCOUNT_USER_ACCESS_ID_KEY = "AccountUserAccessKey";
            public const string ACCOUNT_SITE_ID_KEY = "AccountUserSiteKey";
            public const string ORGANIZATION_KEY = "OrganizationKey";
            public const string ACCOUNT_AVATAR_URL_KEY = "AccountAvatarUrlKey";
            public const string TOKEN_KEY = "TokenKey";
            public const string AVAILABLE_ORGANIZATIONS_KEY = "AvailableOrganizationsKey";
            public const string IS_ADMIN_KEY = "IsAdminKey";
            public const string IS_INDIVIDUAL_KEY = "IsIndividual";
            public const string IS_INTERNAL_USER_KEY = "IsInternalUser";
            public const string USER_ROLE_KEY = "UserRoleKey";
            public const string SUBSCRIPTION_KEY = "Subscription";
            public const string PASSWORD_KEY = "password";
            public const string ORG_OWNER_USER_ID_KEY = "OrgOwnerUserIDKey";
            public const string COUNTRY_ID_KEY = "CountryIDKey";
            public const string IS_RESTRICTED_KEY = "IsRestrictedKey";
            public const string ALLOW_PINNED_SETLIST_KEY = "AllowPinnedSetlistKey";
            public const string SETLIST_UPDATED_DATETIME_KEY = "SetlistUpdatedDateTimeKey";
        }

        public static class Analytics
        {
            public const int APP_CENTER_PROPERTY_LIMIT = 20;
            public const int APP_CENTER_PROPERTY_CHAR_LIMIT = 125;
        }

        public static class ApiEnvironmentKeys
        {
            public const string SELECTED_ENVIRONMENT = "selectedEnvironment";
        }

        public static class AppCallbackUrlParameters
        {
            public const string RehearsalMixPurchase = "purchase";
        }

        public static class CacheKeys
        {
            public const string KEY_LIST = "KeyList";
            public const string LANGUAGE_LIST = "LanguageList";
            public const string CAPO_LIST = "CapoList";
            public const string DEFAULT_ORG_RESULT = "DefaultOrgResult";
            public const string SERVICE_TYPE_LIST = "ServiceTypeList";
            public const string TIME_SIGNATURE_LIST = "TimeSignatureList";
            public const string SECTION_INFO_LIST = "SectionInfoList";
        }

        public static class Chars
        {
            public const string OPEN_QUOTE = "“";

            public const string CLOSE_QUOTE = "”";

            public const string FLAT = "♭";

            public const string SHARP = "♯";

            public const string FORWARD_SLASH = "/";

            public const string ELLIPSIS = "...";
        }

        public static class DefaultSetlistSongs
        {
            public const int EN_SONG_1_CLID = 47;
            public const int EN_SONG_2_CLID = 1247;
            public const int EN_SONG_3_CLID = 1277;
            public const int EN_SONG_4_CLID = 699;
            public const int EN_SONG_5_CLID = 180;

            public const int FR_SONG_1_CLID = 638;
            public const int FR_SONG_2_CLID = 682;
            public const int FR_SONG_3_CLID = 593;
            public const int FR_SONG_4_CLID = 971;
            public const int FR_SONG_5_CLID = 550;

            public const int ES_SONG_1_CLID = 1278;
            public const int ES_SONG_2_CLID = 1024;
            public const int ES_SONG_3_CLID = 2292;
            public const int ES_SONG_4_CLID = 1151;
            public const int ES_SONG_5_CLID = 3485;

            public const int PT_SONG_1_CLID = 3467;
            public const int PT_SONG_2_CLID = 3845;
            public const int PT_SONG_3_CLID = 2397;
            public const int PT_SONG_4_CLID = 2939;
            public const int PT_SONG_5_CLID = 324;
        }

        public static class Developement
        {
            public const string SIMULATOR_SUFFIX = " Simulator";
        }

        public static class DialogMessageLength
        {
            public const double SHORT = 300.0;
            public const double STANDARD = 1000.0;
        }

        public static class DomainModels
        {
            public const int DEFAULT_VERSION = 1;
        }

        public static class FirstLaunchKeys
        {
            public const string HAS_LAUNCHED_BEFORE = "hasRunBefore";
            public const string HAS_SHOWN_FIRST_LAUNCH_EXPERIENCE = "hasShownFirstLaunchExperienceBefore";
        }

        public static class HexColors
        {
            public const string LIGHT_THEME_IMAGE_BUTTON = "A2A0A7";

            public const string WHITE = "FFFFFF";

            public const string BLACK = "000000";

            public const string HIGH_VIOLET = "6C5EEB";

            public const string CHARTBUILDER_BLUE = "147EFB";

            public const string CHARTBUILDER_PURPLE_2 = "5D6CE7";

            public const string STEEL = "E6E5EA";

            public const string GRAY_04 = "919191";

            public const string GRAY_06 = "282828";
        }

        public static class ImageResources
        {
            public const string MISSING_ALBUM_ART = "res:missingAlbumArt.svg";

            public const string MISSING_USER_AVATAR = "res:missingUserAvatar.svg";

            public const string ELLIPSE = "res:ellipse.svg";

            public const string ADDED_CHECKMARK = "res:addedCheckmark.svg";

            public const string CLOSE_BUTTON = "res:closeIcon.svg";

            public const string BACK_ARROW_FORMS = "res:backArrowForms.svg";

            public const string DISCLOSURE_ARROW = "res:disclosureArrow.svg";

            public const string ADD_TO_SETLIST = "res:addToSetlist.svg";

            public const string SHARP = "res:sharp.svg";

            public const string FLAT = "res:flat.svg";

            public const string NO_CAPO = "res:noCapo.svg";

            public const string CHECKMARK = "res:checkmark.svg";

            public const string DROP_DOWN_ARROW = "res:dropdownArrow.svg";

            public const string RADIO_DESELECTED = "res:radioButtonEmpty.svg";

            public const string EDIT_SETLIST = "res:editSetlist.svg";

            public const string OPEN_SETLIST = "res:openSetlist.svg";

            public const string COMMENT = "res:comment.svg";

            public const string NOTIFY_TEAM = "res:notifyTeam.svg";

            public const string DELETE = "res:delete.svg";

            public const string CHECK_FOR_CHART_UPDATES = "res:checkForChartUpdates.svg";

            public const string CLOUD_DOWNLOAD = "res:cloudDownload.svg";

            public const string KEY_FEATURE = "res:keyFeature.svg";

            public const string CAPO = "res:capoFeature.svg";

            public const string CHORDS_LYRICS = "res:chordsLyric.svg";

            public const string AUDIO = "res:audioFeature.svg";

            public const string SONG_MAP = "res:songMap.svg";

            public const string MD_NOTES = "res:mdNotesFeature.svg";

            public const string SETLISTS = "res:setlistsFeature.svg";

            public const string CHORD_DISPLAY_NUMBERS = "res:numbers.svg";

            public const string AUDIO_MIX = "res:audioMixFeature.svg";

            public const string CHARTBUILDER = "res:chartbuilder.svg";

            public const string REHEARSALMIX = "res:rehearsalMix.svg";

            public const string PLUS = "res:plus.svg";

            public const string THEME = "res:theme.svg";

            public const string ORGANIZATION = "res:organization.svg";
            
            public const string SUBSCRIPTIONS = "res:subscriptions.svg";

            public const string EXTERNAL_CONTROLLER = "res:externalController.svg";

            public const string SUPPORT = "res:support.svg";

            public const string INFO = "res:info.svg";

            public const string COPY = "res:copy.svg";

            public const string SAVE_TO_CLOUD = "res:saveToCloud.svg";

            public const string SETLIST_NOTE = "res:setlistNote.svg";

            public const string REMOVE = "res:remove.svg";

            public const string WARNING_FORMS = "res:warningForms.svg";

            public const string PLAYBACK_SYNC = "res:playbackSync.svg";

            public const string USER_GUIDE = "res:userGuide.svg";

            public const string DEVELOPER_TOOLS = "res:developerTools.svg";

            public const string CHURCH_STREAMING_LICENSE = "res:csl.svg";

            public const string MUTED = "res:muted.svg";
        }

        public static class KeyAccidental
        {
            public const string FLAT = "b";

            public const string SHARP = "#";
        }

        public static class LanguageAbbreviations
        {
            public const string ENGLISH = "en";
            public const string SPANISH = "es";
            public const string PORTUGUESE = "pt";
            public const string FRENCH = "fr";
            public const string KOREAN = "ko";
        }

        public static class NavigationDeviceAppCenterName
        {
            public const string AIRTURN_KEYBOARD = "AirTurn DUO / QUAD";
            public const string CODA_MUSIC_STOMP = "Coda Music Stomp";
            public const string AIRTURN_DIRECT = "AirTurn Direct";
            public const string IRIG_BLUEBOARD = "iRig Blueboard";
            public const string DONNER_PEDAL = "Donner Bluetooth Pedal";
            public const string EXTERNAL_MIDI = "External MIDI";
        }

        public static class PlaybackSyncKeys
        {
            public const string LAST_CONNECTED_ADDRESS = "lastConnectedAddress";
        }

        public static class RecordPaging
        {
            public const int DEFAULT_PAGE = 1;
            public const int FETCH_MORE_THRESHOLD = 5;
            public const int SONGS_PAGE_SIZE = 50;
            public const int DEFAULT_SEARCH_PAGE_SIZE = 30;
            public const int PEOPLE_PAGE_SIZE = 25;
        }

        public static class RehearsalMix
        {
            public const int ReferenceTrackPartID = 1203;

            public const string UpMix = "up";
            public const string MinusMix = "minus";

            public static class PartID
            {
                public const int AuxDrums = 1245;
                public const int AuxDrumsLive = 1246;
                public const int Drums = 6;
                public const int DrumsLive = 1192;
                public const int Perc = 11;
                public const int PercLive = 1201;
                public const int Perc2 = 103;
                public const int Perc2Live = 1231;
            }
        }

        public static class SectionID
        {
            public const int CountOff = 7;
            public const int Ending = 8;
        }

        public static class UpgradeCheckKeys
        {
            public const string PREVIOUS_VERSION = "previousVersion";
        }

        public static class Validation
        {
            /// <summary>
            /// email
            /// </summary>
            public const string EMAIL_REGEX = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";

            /// <summary>
            /// with minimum 8 characters length which contains at least one lowercase, one uppercase, and one numeric digit.
            /// </summary>
            public const string PASSWORD_REGEX = @"^(?=.*\d)(?=.*[a-z])(?=.*[A-Z]).{8,50}$";
        }
    }
}
