/*
 * Input for the Android and iOS required versions and a reason text, named as in AppInfo.
 */
namespace LearnAzureBackend.Requests
{
    public class AppInfoModel
    {
        public string AndroidRequiredVersion { get; set; }

        public string iOSRequiredVersion { get; set; }

        public string ReasonDescription { get; set; }
    }
}
