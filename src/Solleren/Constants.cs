/*
 * Holds the server endpoints and local paths the app uses. The host comes from the SOLLEREN_API
 * environment variable when it is set. Static initializers run in textual order, so apiHost and
 * apiDomain must stay above the URLs built from them.
 */
namespace Solleren
{
    public class Constants
    {
        public static string apiHost = System.Environment.GetEnvironmentVariable("SOLLEREN_API") ?? "https://api.example";
        public static string apiDomain = apiHost + "/dashboard/android_services/windows_app/";
        public static string schoolId = "32";

        public static string sendOtpApiUrl = apiHost + "/dashboard/android_services/send_otp_sms_from_app.php";
        public static string verifyPhoneApiUrl = apiDomain + "user_mobile_verification.php";
        public static string verifyOtpApiUrl = apiDomain + "user_update_otp.php";
        public static string loginApiUrl = apiDomain + "locklogin.php";
        public static string registerApiUrl = apiDomain + "user_register.php";

        public static string getOfflineVideosApiUrl = apiHost + "/dashboard/android_services/downloadable_videos/all_school_downloadableVideos.php";

        public static string webviewUrl = "https://webapp.example/webapp/login?user_phone=";

        /// <summary>
        /// Resolves to the per-user local application data folder, then the executing assembly's
        /// name, then a trailing backslash, so file names such as loginFlagFile can be appended
        /// directly.
        /// </summary>
        public static string localFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "\\";
        public static string loginFlagFile = "event.log";
    }
}
