// J35: the REST client Api against the stand-in backend started in this process; each call is
// checked by its effect on a later call.
using System;
using System.Linq;
using System.Text;
using LearnAzureBackend.Requests;
using MilaDor.APIClient;
using MilaDor.Backend;
using Xunit;

namespace MilaDor.Tests
{
    /// <summary>
    /// Starts the backend once for the ApiTests class through IClassFixture, so every test shares
    /// one server and its stored data; the server is disposed after the class's last test.
    /// </summary>
    public sealed class BackendFixture : IDisposable
    {
        /// <summary>
        /// Blocks on the asynchronous start because the fixture is built in a constructor, which
        /// cannot await.
        /// </summary>
        public RunningBackend Server { get; } = BackendServer.Start().GetAwaiter().GetResult();
        public void Dispose() => Server.Dispose();
    }

    public class ApiTests : IClassFixture<BackendFixture>
    {
        readonly string url;
        public ApiTests(BackendFixture f) => url = f.Server.ApiUrl;

        /// <summary>
        /// Each call yields a separate Api aimed at the shared backend, so one test can act as
        /// several callers.
        /// </summary>
        Api Client()
        {
            var api = new Api();
            api.Init(url);
            return api;
        }

        (Api, string) SignUp(string password = "pw-1")
        {
            // A new GUID in the address keeps each registration unique, since all tests write to
            // the same backend.
            var email = $"u{Guid.NewGuid():N}@mail.test";
            var api = Client();
            // The null-conditional turns a failed registration into an assertion failure instead
            // of a NullReferenceException; the tests then make their calls through this same api.
            Assert.NotNull(api.Register(email, password, "Test User", new DeviceInfoModel { DeviceId = "dev-1" }, null)?.Token);
            return (api, email);
        }

        [Fact]
        public void SetRequiredAppVersion_IsSeenOnLaunch()
        {
            var (api, email) = SignUp();
            Assert.True(api.SetRequiredAppVersion("2.1", "3.4", "security fix"));
            var launch = api.GetProfileOnLaunch(email);
            // Argument order matters: the first value passed, 2.1, comes back as the iOS version
            // and the second, 3.4, as the Android one.
            Assert.Equal(("3.4", "2.1", "security fix"), (launch.AppInfo.AndroidRequiredVersion, launch.AppInfo.iOSRequiredVersion, launch.AppInfo.ReasonDescription));
            Assert.Equal(email, launch.Profile.Email);
            Assert.Empty(launch.Payments);
        }

        [Fact]
        public void UpdateLibrary_IsServedByGetLibraryAndListedOnLaunch()
        {
            var (api, email) = SignUp();
            Assert.True(api.UpdateLibrary("EX-1", "2024-01-01", "old text"));
            // With two versions of EX-1 stored, GetLibrary without a version serves the 2024-06-01
            // text, with a version it serves that one, and an exam never stored gives null.
            Assert.True(api.UpdateLibrary("EX-1", "2024-06-01", "new text", email));
            Assert.Equal("new text", api.GetLibrary("EX-1").Content);
            Assert.Equal("old text", api.GetLibrary("EX-1", "2024-01-01").Content);
            Assert.Null(api.GetLibrary("EX-2"));
            Assert.Contains(api.GetProfileOnLaunch(email).ExamVersions, v => v.ExamName == "EX-1" && v.Version == "2024-06-01");
        }

        [Fact]
        public void QuestionFeedback_IsListedThenReviewed()
        {
            var (api, email) = SignUp();
            Assert.True(api.SendQuestionFeedback(new QuestionFeedbackModel { FullNumber = "1.2", ExamName = "EX-FB", Feedback = "typo", UserEmail = email }));
            // Assert.Single fails unless exactly one feedback exists for EX-FB, and returns that
            // item so it can be checked.
            Assert.False(Assert.Single(api.GetQuestionsFeedback("EX-FB").QuestionFeedbacks).IsReviewed);
            // The review names the feedback by number, exam and email; the next check expects that
            // same single item updated, with its original text kept.
            Assert.True(api.ReviewQuestionFeedback(new QuestionReviewModel { FullNumber = "1.2", ExamName = "EX-FB", UserEmail = email, IsReviewed = true, ReviewComment = "fixed" }));
            var reviewed = Assert.Single(api.GetQuestionsFeedback("EX-FB").QuestionFeedbacks);
            Assert.Equal((true, "fixed", "typo"), (reviewed.IsReviewed, reviewed.ReviewComment, reviewed.Feedback));
        }

        [Fact]
        public void ChangePassword_OnlyTheNewPasswordSignsIn()
        {
            var (api, email) = SignUp("old-pw");
            string shown = null;
            // Keeps only the last message reported, so each assertion sees the most recent error.
            api.ShowError = (r, _) => shown = r?.Message;
            Assert.False(api.ChangePassword(email, "wrong", "new-pw"));
            Assert.Equal("The current password is wrong.", shown);
            Assert.True(api.ChangePassword(email, "old-pw", "new-pw"));
            Assert.Null(api.Login(email, "old-pw", null, null));
            Assert.Equal("Wrong password.", shown);
            Assert.NotNull(api.Login(email, "new-pw", null, null));
        }

        [Fact]
        public void GetClientInfo_ShowsCallerAddressAndAgent()
        {
            var api = new Api();
            // The second Init argument sets the user agent, which the backend echoes together with
            // the loopback address the call came from.
            api.Init(url, "TestAgent/1.0");
            var info = api.GetClientInfo();
            Assert.Contains("127.0.0.1", info);
            Assert.Contains("TestAgent/1.0", info);
        }

        [Fact]
        public void Certificate_IsPngComputedFromTheName()
        {
            var (api, email) = SignUp();
            byte[] Png(string name) => Convert.FromBase64String(api.Certificate(email, name, "EX-1", "2024-06-01"));
            var png = Png("Ann Lee");
            Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png.Take(8));
            // IHDR's type sits at offset 12, after the 8-byte signature and the 4-byte length;
            // IEND's type sits 8 bytes from the end, before its 4-byte CRC, so the file starts and
            // ends on whole chunks.
            Assert.Equal(("IHDR", "IEND"), (Encoding.ASCII.GetString(png, 12, 4), Encoding.ASCII.GetString(png, png.Length - 8, 4)));
            // The image depends only on its inputs: the same name gives identical bytes and
            // another name gives different ones.
            Assert.Equal(png, Png("Ann Lee"));
            Assert.NotEqual(png, Png("Bob Ray"));
        }

        [Fact]
        public void ProfileByProviderUserId_FindsTheProviderAccount()
        {
            var email = $"p{Guid.NewGuid():N}@mail.test";
            var id = Guid.NewGuid().ToString("N");
            Assert.NotNull(Client().LoginWithProvider(email, "Pat Doe", null, id, "idp", null, null)?.Token);
            // The lookup runs on a fresh client that never signed in, and finds the account by the
            // id passed to LoginWithProvider.
            var part = Client().GetProfileByAppleUserId(id);
            Assert.Equal(("Pat Doe", email), (part.FullName, part.Email));
            Assert.Null(Client().GetProfileByAppleUserId("unknown"));
        }

        [Fact]
        public void Unauthorized_GoesToLogin_AndServerMessage_IsShown()
        {
            var (api, email) = SignUp();
            var stranger = Client();
            stranger.Token = "not-a-token";
            int logins = 0;
            string shown = null;
            stranger.GotoLogin = () => logins++;
            stranger.ShowError = api.ShowError = (r, _) => shown = r?.Message ?? "no message";
            Assert.Null(stranger.GetProfileOnLaunch(email));
            Assert.False(stranger.UpdateLibrary("EX-1", "v1", "text"));
            // Both rejected calls went to GotoLogin and neither reached ShowError, so shown is
            // still null.
            Assert.Equal((2, null), (logins, shown));
            // Through the registered client the null version is refused, and the server's message
            // reaches ShowError.
            Assert.False(api.UpdateLibrary("EX-1", null, "text"));
            Assert.Equal("Version is required", shown);
        }
    }
}
