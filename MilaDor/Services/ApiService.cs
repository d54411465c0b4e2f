/*
 * Wraps the calls the app makes to its backend client and turns their results into simple values
 * such as a token, a bool or a payment response. InitApiEngine must run first: it gives the shared
 * Api.Instance its error and login-redirect callbacks and its stored token. The other methods add
 * device and location details from GetDeviceInfo and GetLocationInfo and call the client. The
 * blocking client calls are moved off the calling thread with Task.Run. OnAppLaunch shares the
 * static SyncedWithBackend flag so that a later launch can skip a full profile sync.
 */
using MilaDor;
using MilaDor.APIClient;
using MilaDor.Models;
using MilaDor.Services;
using MilaDor.Views;
using MilaDor.Views.Startup;
using LearnAzureBackend.Requests;
using LearnAzureBackend.Responses;
using RestSharp;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MilaDor.Services
{
    public class ApiService
    {
        /// <summary>
        /// Set true only after OnAppLaunch has stored the profile, purchases and exam versions, and
        /// reset to false at the start of each forced or first sync.
        /// </summary>
        public static bool SyncedWithBackend { get; set; }

        public static void InitApiEngine()
        {
            Logger.Log("Initializing API engine...");
            // The callback may be raised off the UI thread, so the alert is posted to the main
            // thread. The message falls back from the response object's Message to the transport
            // error, then to the HTTP status text, then to a fixed text.
            Api.Instance.ShowError = (robj, response) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var msg = robj?.Message;
                    if (string.IsNullOrEmpty(msg))
                        msg = response?.ErrorMessage;

                    if (string.IsNullOrEmpty(msg))
                        msg = response?.StatusDescription;

                    if (string.IsNullOrEmpty(msg))
                        msg = "Unable to connect to server or server error.";

                    App.Error(msg, "Backend Response");
                });
            };
            Api.Instance.GotoLogin = () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AppShell.Goto<LoginPage>();
                });
            };
            // With no stored user the client gets an empty token rather than null.
            Api.Instance.Token = StorageUsers.Me?.token ?? "";
            Api.Instance.UserAgentHeader = App.AppName;
        }

        static void Error(Exception ex, string action)
        {
            Logger.Error(ex, action);
            // The action name and exception text are joined into one alert, e.g. action "Login"
            // gives "Something wrong on Login. ... Reason: ...".
            var msg = "Something wrong on " + action + ". " + Environment.NewLine + "Reason: " + ex.Message + ". Please try again later";
            Device.BeginInvokeOnMainThread(() =>
            {
                App.Error(msg, "Oops!");
            });
        }

        public static async Task<string> Login(string email, string password)
        {
            try
            {
                if (!OfflinePopup.CheckInternet(true))
                    return null;

                var device = GetDeviceInfo();
                var location = GetLocationInfo();

                var token = await Task.Run(() => Api.Instance.Login(email, password, device, location));
                // A blank or whitespace token is reported as null, so callers only need to test
                // for null.
                if (string.IsNullOrWhiteSpace(token))
                    return null;
                
                return token;
            }
            catch (Exception ex)
            {
                Error(ex, "Login");
                return null;
            }
        }

		/// <summary>
		/// Unlike Login, this method and LoginWithProvider check no connectivity and catch no
		/// exceptions, so client failures reach the caller.
		/// </summary>
		internal static async Task<string> Register(string email, string password,
			string fullName)
		{
			var device = GetDeviceInfo();
			var location = GetLocationInfo();

			var token = (await Task.Run(() => Api.Instance.Register(email, password, fullName, device, location)))?.Token;

			if (string.IsNullOrWhiteSpace(token))
				return null;
			
			return token;
		}

        internal static async Task<string> LoginWithProvider(string email, string name, string photoUrl, string appleUserId, string provider)
        {
            var device = GetDeviceInfo();
            var location = GetLocationInfo();
            var token = (await Task.Run(() => Api.Instance.LoginWithProvider(email, name, photoUrl, appleUserId, provider, device, location)))?.Token;

            if (string.IsNullOrWhiteSpace(token))
                return null;

            return token;
        }

		internal static async Task<bool> OnAppLaunch(bool forceSyncWithBackend)
        {
            try
            {
                if (!OfflinePopup.CheckInternet(false))
                    return false;

                // An earlier sync is reused unless the caller forces a new one.
                if (SyncedWithBackend && !forceSyncWithBackend)
                    return true;

                SyncedWithBackend = false;

                // Needs StorageUsers.Me to be set; if it is null, the exception is caught below
                // and the method returns false.
                var data = await Task.Run(() => Api.Instance.GetProfileOnLaunch(StorageUsers.Me.email));
                if (data is null || data.IsSuccess != true)
                    return false;

				// Profile, purchases and exam versions are stored in this order, and the flag is
				// set only after all three succeed.
				StorageUsers.UpdateProfile(data.Profile, data.AppInfo);
				StoragePurchases.SyncPurchasesWithServer(data.Payments);
				LearnStorage.SetExamVersions(data.ExamVersions);

                SyncedWithBackend = true;
            }
            catch (Exception ex)
            {
                Error(ex, "App Launch");
                return false;
            }

            return true;
        }

        internal static async Task<bool> SendQuestionFeedback(PopupQuizAnswerViewModel viewModel, string feedback)
        {
            if (!OfflinePopup.CheckInternet(true))
                return false;
            
            var deviceId = PlatformDelegates.GetDeviceId();
            var model = new QuestionFeedbackModel
            {
                FullNumber = viewModel.Question.FullNumber,
                ExamName = StorageUsers.ActiveExamStr,
                QuestionText = viewModel.QuestionText,
                CorrectAnswer = viewModel.Question.CorrectAnswer.ToString(),
                UserAnswer = viewModel.Question.UserAnswer.ToString(),
                Feedback = feedback,
                UserEmail = StorageUsers.Me.email,
                DeviceId = deviceId
            };

            return await Task.Run(() => Api.Instance.SendQuestionFeedback(model));
        }

        /// <summary>
        /// Runs on the calling thread, unlike the Task-based methods.
        /// </summary>
        internal static bool SendPassword(string email)
        {
            if (!OfflinePopup.CheckInternet(true))
                return false;

            return Api.Instance.SendPassword(email);
        }

        /// <summary>
        /// Holds the first successful lookup for the rest of the process; the fallback result below
        /// is never cached, so a failed lookup is tried again on the next call.
        /// </summary>
        static LocationInfoModel _cachedLocationInfo;
        static LocationInfoModel GetLocationInfo()
        {
            try
            {
                if (_cachedLocationInfo != null)
                    return _cachedLocationInfo;

				var info = PlatformDelegates.GetLanguageAndCountry();

                _cachedLocationInfo = new LocationInfoModel
                {
					Language = info?.Language,
					Country = info?.Country
				};

                return _cachedLocationInfo;
            }
            catch
            {
                // Fallback when the platform lookup throws: region and language are taken from the
                // current UI culture's display names.
                var c = CultureInfo.CurrentUICulture;
                if (c is null)
                    return null;

                var region = new RegionInfo(c.Name);

                return new LocationInfoModel
                {
                    Country = region.DisplayName,
                    Language = c.DisplayName
                };
            }
        }

        static DeviceInfoModel GetDeviceInfo()
        {
            return new DeviceInfoModel
            {
                Manufacturer = $"{DeviceInfo.Manufacturer} ({DeviceInfo.Model})",
                DeviceName = DeviceInfo.Name,
                DeviceId = PlatformDelegates.GetDeviceId(),
                OsVersion = $"{Device.RuntimePlatform} {DeviceInfo.VersionString} ({DeviceInfo.DeviceType})",
                DeviceIdiom = DeviceInfo.Idiom.ToString(),
                AppVersion = App.AppName + " " + Utils.GetVersionString()
            };
        }

        public static PaymentResponse NewPayment(IAPService.PurchaseResult purchase, IAPService.ProductInfo productInfo)
        {
            var location = GetLocationInfo();
            var device = GetDeviceInfo();

            var model = new NewPaymentModel
            {
                Email = StorageUsers.Me.email,
                ExamName = productInfo.IsAnyExam ? "AWS-ANY" : StorageUsers.ActiveExamStr,
                Price = purchase.Price,
                Currency = productInfo.BillingProductObj.CurrencyCode,
                Country = location?.Country,
                DeviceId = device?.DeviceId,
                OS = Device.RuntimePlatform.ToLower(),
                PurchaseDate = DateTime.Now,
                PurchaseId = purchase.PurchaseId,
                PurchaseToken = purchase.Token,
                PurchaseState = purchase.State.ToString(),
                WasConsumed = purchase.WasConsumed,
                IsSubscription = purchase.IsSubscription,
                ProductId = productInfo.ProductId,
                PurchaseResultJson = purchase.PurchaseObject.SafeAsJson(),
                ProductInfoJson = productInfo.SafeAsJson(),
                AppVersion = Utils.GetVersionString()
            };

            // Synchronous; the caller gets the client's response as is.
            return Api.Instance.NewPayment(model);
        }

        [HandleExceptions]
        internal static void NewDevice()
		{
			var email = StorageUsers.Me.email;

			Logger.Log($"Saving new device on server for {email}");
			var location = GetLocationInfo();
			var device = GetDeviceInfo();

			// The profile is fetched first, and the device is only saved when that fetch reports
			// success; otherwise the method returns without any message.
			var p = Api.Instance.GetProfile(email);
			if (p?.IsSuccess != true) return; // On Failure, silently

			// The existing full name is sent back unchanged so that only the device and location
			// data change.
			Api.Instance.UpdateProfile(email, StorageUsers.Me.full_name, device, location);

			Logger.Log($"Device successfully saved on server for {email}");
		}

		internal static async Task<bool> SendFeedback(string messageText, string email)
		{
			if (!OfflinePopup.CheckInternet(true))
				return false;

			var dm = GetDeviceInfo();

			return await Task.Run(() => Api.Instance.ContactUs(email, messageText, dm));
		}

		internal static bool DeleteAccount(string email)
		{
			// No connectivity check is made before the call.
			return Api.Instance.DeleteUser(email);
		}
	}
}
