/*
 * Wraps the backend REST API through RestSharp for auth, profile, payment, certificate, library
 * and feedback calls. Each public method builds a request model and passes it to one of two
 * generic helpers. The helpers add the bearer Token and User-Agent headers, execute synchronously
 * and deserialize the JSON body with Newtonsoft.Json. A 401 calls GotoLogin unless the caller opts
 * out, any other failure calls ShowError, and in both cases the helper returns null. The auth
 * methods clear Token first and then store the token the response carries, so later calls on the
 * shared Instance are authorized with it.
 */
using System;
using System.Net;
using MilaDor;
using LearnAzureBackend.Requests;
using LearnAzureBackend.Responses;
using Newtonsoft.Json;
using RestSharp;

namespace MilaDor.APIClient
{
	public class Api
	{
		/// <summary>
		/// Replaced on every Init, so calling Init again points all later requests at the new base
		/// URL.
		/// </summary>
		private RestClient client;
		const string DefaultBaseUrl = "https://exam-backend.example/api";
		public string BaseUrl { get; set; }

		public string UserAgentHeader { get; set; }

		/// <summary>
		/// Sent as "Bearer {Token}" on every request; when Token is empty or null the header still
		/// goes out with only the scheme word.
		/// </summary>
		public string Token { get; set; } = "";

		public Action BlockUI { get; set; }
		public Action UnblockUI { get; set; }
		/// <summary>
		/// Receives the deserialized body, which may be null or may not be an ILAResponseObject,
		/// together with the raw response; the default does nothing.
		/// </summary>
		public Action<ILAResponseObject, RestResponse> ShowError = (_, __) => { };
		/// <summary>
		/// Called instead of ShowError on a 401 unless the call opted out; the default does
		/// nothing.
		/// </summary>
		public Action GotoLogin = () => { };
	
		public void Init(string url, string userAgentHeader = "Learn Azure") {
			client = new RestClient(url);
			BaseUrl = url;
            UserAgentHeader = userAgentHeader;
		}

		/// <summary>
		/// Built once by the constructor below, so the environment URL is read when the type is
		/// first initialized.
		/// </summary>
		public static Api Instance { get; } = new Api();

		public Api()
        {
			// MILADOR_API_URL, when set, overrides the built-in default base URL.
			Init(Environment.GetEnvironmentVariable("MILADOR_API_URL") ?? DefaultBaseUrl);
		}

		/// <summary>
		/// Starts from a fresh T so that, when JSON parsing throws, the caller still gets an
		/// object. If that T is an ILAResponseObject, its Message holds errorMessage, a newline and
		/// the exception text. A successful parse replaces this object entirely, so Message then
		/// comes only from the server body.
		/// </summary>
		T SafeDeserialize<T>(RestResponse response, string errorMessage = "Unexpected serialization error. Try to restart the app.") where T : class, new()
		{
			var responseT = new T();
			try
			{
				responseT = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(response.Content);
			}
			catch (Exception exc)
			{
				if (responseT is ILAResponseObject responseObject)
					responseObject.Message = $"{errorMessage}{Environment.NewLine}{exc.Message}";
			}
			return responseT;
		}

		/// <summary>
		/// Sends a GET with optional query pairs and returns the parsed body on success. On any
		/// failure it first routes the failure to GotoLogin or ShowError and then returns null.
		/// </summary>
		T DoGetApiCall<T>(string endpoint, params (string, object)[] qparams) where T : class, new()
		{
			var request = new RestRequest(endpoint, Method.Get);
			request.AddHeader("Authorization", $"Bearer {Token}");
			request.AddHeader("User-Agent", UserAgentHeader);

			if (qparams != null)
			{
				foreach (var (k, v) in qparams)
				{
					// Each value goes through ToString and is URL-encoded, which is why GetLibrary
					// turns a null version into an empty string.
					request.AddQueryParameter(k, v.ToString(), true);
				}
			}

			var response = client.Execute(request);
			var responseT = SafeDeserialize<T>(response);

			// The body is deserialized before the status check so that an error body can still be
			// handed to ShowError.
			if (!response.IsSuccessful)
			{
				var err = responseT as ILAResponseObject;
				if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					GotoLogin();
					return null;
				}
				ShowError(err, response);
				return null;
			}
			// Whatever IsSuccess the server sent is overwritten with true on a successful status;
			// the bool-returning wrappers below rely on this.
			var suc = responseT as ILAResponseObject;
			if (suc != null)
				suc.IsSuccess = true;

			return responseT;
		}

		/// <summary>
		/// Follows the same flow as DoGetApiCall, but serializes requestBody as JSON and uses the
		/// chosen HTTP method. Passing gotoLoginUnauthorized as false sends a 401 to ShowError
		/// instead of GotoLogin; the login, registration and account calls do this, so a rejected
		/// request shows an error rather than redirecting.
		/// </summary>
		TResponse DoBodyApiCall<TResponse, TRequest>(string endpoint, TRequest requestBody, Method method = Method.Post, bool gotoLoginUnauthorized = true) where TResponse : class, new() where TRequest : class
		{
			var request = new RestRequest(endpoint, method);
			request.AddHeader("Authorization", $"Bearer {Token}");
			request.AddHeader("User-Agent", UserAgentHeader);
			request.AddJsonBody(requestBody);

			var response = client.Execute(request);
			var responseT = SafeDeserialize<TResponse>(response);

			if (!response.IsSuccessful)
			{
				var err = responseT as ILAResponseObject;
				if (response.StatusCode == HttpStatusCode.Unauthorized && gotoLoginUnauthorized)
				{
					GotoLogin();
					return null;
				}
				ShowError(err, response);
				return null;
			}
			var suc = responseT as ILAResponseObject;
			if (suc != null)
				suc.IsSuccess = true;

			return responseT;
		}

		public LoginResponse Register(string email, string password, string fullName, DeviceInfoModel device, LocationInfoModel location)
		{
			// Cleared before the call so the registration request does not carry an earlier
			// session's token; on failure it stays null because response is null.
			Token = null;
			var response = DoBodyApiCall<LoginResponse, RegisterModel>("auth/register", new RegisterModel
			{
				Email = email.NormalizeEmail(),
				Password = password,
				FullName = fullName.Trim(),
				Country = location?.Country,
				Language = location?.Language,
				IP = location?.IP,
				Manufacturer = device?.Manufacturer,
				DeviceName = device?.DeviceName,
				DeviceId = device?.DeviceId,
				OsVersion = device?.OsVersion,
				DeviceIdiom = device?.DeviceIdiom,
			}, Method.Post, false);
			Token = response?.Token;
			return response;
		}

		/// <summary>
		/// Unlike Register, this returns only the token, and only when the call succeeded; a null
		/// result means failure.
		/// </summary>
		public string Login(string email, string password, DeviceInfoModel device, LocationInfoModel location)
		{
			Token = null;
			var response = DoBodyApiCall<LoginResponse, LoginModel>("auth/login", new LoginModel
			{
				Email = email.NormalizeEmail(),
				Password = password,
				Country = location?.Country,
				Language = location?.Language,
				IP = location?.IP,
				Manufacturer = device?.Manufacturer,
				DeviceName = device?.DeviceName,
				DeviceId = device?.DeviceId,
				OsVersion = device?.OsVersion,
				DeviceIdiom = device?.DeviceIdiom,
			}, Method.Post, false);
			Token = response?.Token;
			if (response?.IsSuccess != true)
				return null;
			return Token;
		}

		/// <summary>
		/// Works like Register but for sign-in through an external provider.
		/// </summary>
		public LoginResponse LoginWithProvider(string email, string fullName, string photoUrl, string appleUserId, string provider, DeviceInfoModel device, LocationInfoModel location)
		{
			Token = null;
			var response = DoBodyApiCall<LoginResponse, LoginWithProviderModel>("auth/loginWithProvider", new LoginWithProviderModel
			{
				Email = email.NormalizeEmail(),
				Password = Guid.NewGuid().ToString("N"),
				FullName = fullName.Trim(),
				Provider = provider,
				PictureUrl = photoUrl,
				AppleUserId = appleUserId,
				Country = location?.Country,
				Language = location?.Language,
				IP = location?.IP,
				Manufacturer = device?.Manufacturer,
				DeviceName = device?.DeviceName,
				DeviceId = device?.DeviceId,
				OsVersion = device?.OsVersion,
				DeviceIdiom = device?.DeviceIdiom,
			}, Method.Post, false);
			Token = response?.Token;
			return response;
		}

		/// <summary>
		/// Returns true only when the PUT succeeded; a 401 is shown as an error rather than sent to
		/// login.
		/// </summary>
		public bool ChangePassword(string email, string currentPassword, string newPassword)
		{
			var response = DoBodyApiCall<MessageResponse, ChangePasswordModel>("auth/changePassword", new ChangePasswordModel
			{
				Email = email,
				NewPassword = newPassword,
				CurrentPassword = currentPassword,
			}, Method.Put, false);
			return response?.IsSuccess == true;
		}

		public bool DeleteUser(string email)
		{
			var response = DoBodyApiCall<MessageResponse, UserEmailModel>("auth/delete", new UserEmailModel
			{
				Email = email,
			}, Method.Delete, false);
			return response?.IsSuccess == true;
		}

		/// <summary>
		/// Returns the server's Message text, or null when the call failed.
		/// </summary>
		public string GetClientInfo()
		{
			var res = DoGetApiCall<MessageResponse>("auth/clientinfo");
			return res?.Message;
		}

		public ProfileResponse GetProfileOnLaunch(string email)
		{
			// string.Normalize is Unicode normalization, so unlike the auth calls the email keeps
			// its case and surrounding spaces.
			return DoGetApiCall<ProfileResponse>("profile/onAppLaunch", ("email", email.Normalize()));
		}

		public ProfileResponse GetProfile(string email)
		{
			return DoGetApiCall<ProfileResponse>("profile", ("email", email.Normalize()));
		}

		public ProfilePartResponse GetProfileByAppleUserId(string appleUserId)
		{
			return DoGetApiCall<ProfilePartResponse>("profile/byAppleUserId", ("appleUserId", appleUserId));
		}

		/// <summary>
		/// Uses the default gotoLoginUnauthorized, so a 401 here triggers GotoLogin.
		/// </summary>
		public ProfileResponse UpdateProfile(string email, string fullName, DeviceInfoModel device, LocationInfoModel location)
		{
			return DoBodyApiCall<ProfileResponse, UpdateProfileModel>("profile", new UpdateProfileModel()
			{
				Email = email,
				FullName = fullName,
				Country = location?.Country,
				Language = location?.Language,
				IP = location?.IP,
				Manufaturer = device?.Manufacturer,
				DeviceName = device?.DeviceName,
				DeviceId = device?.DeviceId,
				OsVersion = device?.OsVersion,
				DeviceIdiom = device?.DeviceIdiom
			}, Method.Put);
		}

		public bool SendPassword(string email)
		{
			var response = DoBodyApiCall<MessageResponse, UserEmailModel>("profile/sendPassword", new UserEmailModel {
				Email = email,
			}, Method.Post, false);
			return response?.IsSuccess == true;
		}

		public PaymentResponse NewPayment(NewPaymentModel model)
		{
			return DoBodyApiCall<PaymentResponse, NewPaymentModel>("profile/payment", model, Method.Post);
		}

		/// <summary>
		/// Returns the certificate image string from Base64Image, or null on failure; a null date
		/// is sent as null in the model.
		/// </summary>
		public string Certificate(string email, string userName, string examName, string date = null)
		{
			var model = new CertificateModel
			{
				Email = email,
				UserName = userName,
				ExamName = examName,
				Date = date,
			};
			var res = DoBodyApiCall<CertificateResponse, CertificateModel>("profile/certificate", model);
			
			return res?.Base64Image;
		}

		/// <summary>
		/// The iOS version comes first in the parameter list; returns true only on a successful
		/// status.
		/// </summary>
		public bool SetRequiredAppVersion(string iosCriticalVerion, string androidCriticalVersion, string description)
		{
			var model = new AppInfoModel {
				AndroidRequiredVersion = androidCriticalVersion,
				iOSRequiredVersion = iosCriticalVerion,
				ReasonDescription = description,
			};
			var res = DoBodyApiCall<MessageResponse, AppInfoModel>("profile/setRequiredAppVersion", model);

			return res?.IsSuccess == true;
		}

		/// <summary>
		/// A null version is sent as an empty version parameter.
		/// </summary>
		public LibraryResponse GetLibrary(string examName, string version = null)
		{
			return DoGetApiCall<LibraryResponse>("library/exam", 
			                                        ("examName", examName),
													("version", version ?? ""));
		}

		public bool UpdateLibrary(string examName, string version, string content, string authorEmail = null)
		{
			var model = new UpdateLibraryModel
			{
				ExamName = examName,
				Version = version,
				Content = content,
				AuthorEmail = authorEmail,
			};
			var res = DoBodyApiCall<MessageResponse, UpdateLibraryModel>("library/update", model, Method.Post);
			return res?.IsSuccess == true;
		}

		public bool SendQuestionFeedback(LearnAzureBackend.Requests.QuestionFeedbackModel model)
		{
			var res = DoBodyApiCall<MessageResponse, LearnAzureBackend.Requests.QuestionFeedbackModel>("feedback/question", model, Method.Post);
			return res?.IsSuccess == true;
		}

		public bool ContactUs(string email, string message, DeviceInfoModel device)
		{
			var model = new ContactUsModel
			{
				Email = email,
				Message = message,
				Manufacturer = device?.Manufacturer,
				DeviceName = device?.DeviceName,
				DeviceId = device?.DeviceId,
				OsVersion = device?.OsVersion,
				DeviceIdiom = device?.DeviceIdiom,
				AppVersion = device?.AppVersion,
			};
			var res = DoBodyApiCall<MessageResponse, LearnAzureBackend.Requests.ContactUsModel>("feedback/contactUs", model, Method.Post);
			return res?.IsSuccess == true;
		}

		public bool ReviewQuestionFeedback(LearnAzureBackend.Requests.QuestionReviewModel model)
		{
			var res = DoBodyApiCall<MessageResponse, LearnAzureBackend.Requests.QuestionReviewModel>("feedback/reviewQuestion", model, Method.Post);
			return res?.IsSuccess == true;
		}

		public LearnAzureBackend.Responses.QuestionFeedbackResponse GetQuestionsFeedback(string exam)
		{
			// The exam is appended directly to the endpoint string rather than passed through
			// AddQueryParameter. An empty string is passed as the body because this helper
			// requires one.
			return DoBodyApiCall<QuestionFeedbackResponse, string>("feedback/getQuestionFeedbacks?exam=" + exam, "", Method.Get);
		}
	}
}

namespace MilaDor
{
	/// <summary>
	/// Declares the two calls a UI layer implements to block and unblock its content.
	/// </summary>
	public interface IUIBridge
	{
		void BlockContent();

		void UnblockContent();
	}
}
