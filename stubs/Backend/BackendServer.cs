// Stand-in replacement for the app's server, which is not in the repository: a minimal web API
// under /api serving every endpoint that MilaDor.APIClient.Api calls, on the shared DTOs.
using System.ComponentModel.DataAnnotations;
using System.Text;
using LearnAzureBackend.Models;
using LearnAzureBackend.Requests;
using LearnAzureBackend.Responses;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Newtonsoft.Json;

namespace MilaDor.Backend;

/// <summary>
/// Starts the stand-in backend in the calling process.
/// <c>await using var b = await BackendServer.Start();</c> listens on 127.0.0.1 at a free port;
/// <c>b.ApiUrl</c> (<c>http://127.0.0.1:&lt;port&gt;/api</c>) is the URL for <c>Api.Init</c> or
/// MILADOR_API_URL, <c>b.Store</c> is the data it holds, disposing <c>b</c> stops it.
/// </summary>
public static class BackendServer
{
    public static async Task<RunningBackend> Start(string url = "http://127.0.0.1:0")
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory, Args = new[] { "--hostBuilder:reloadConfigOnChange=false" } });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        app.Urls.Add(url);
        var store = new BackendStore();
        Map(app, store);
        await app.StartAsync();
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        return new RunningBackend(app, address.TrimEnd('/') + "/api", store);
    }

    // Responses are written with the JSON library the client reads them with, so [JsonIgnore] keeps
    // passwords and tokens out; requests are read with the web defaults the client sends them with.
    static IResult Json(object o, int status = 200) =>
        Results.Content(JsonConvert.SerializeObject(o), "application/json", Encoding.UTF8, status);

    static IResult Reply(int status, string message) => Json(new MessageResponse(status < 300, message), status);

    static IResult Invalid(object model)
    {
        var errors = new List<ValidationResult>();
        return Validator.TryValidateObject(model, new ValidationContext(model), errors, true) ? null
            : Reply(400, string.Join(" ", errors.Select(e => e.ErrorMessage)));
    }

    static void Map(WebApplication app, BackendStore s)
    {
        var gate = new SemaphoreSlim(1);
        app.Use(async (c, next) =>
        {
            await gate.WaitAsync();
            try { await next(); } finally { gate.Release(); }
        });
        var api = app.MapGroup("/api");
        var now = () => DateTime.UtcNow;

        // anonymous: callable without a valid bearer token (sign-in and the calls made before it)
        void Body<T>(string method, string path, bool anonymous, Func<T, Profile, IResult> handle) where T : class =>
            api.MapMethods(path, [method], async (HttpContext c) =>
            {
                var caller = s.Caller(c.Request.Headers.Authorization);
                if (caller == null && !anonymous)
                    return Reply(401, "Please sign in again.");
                T model = null;
                try { model = await c.Request.ReadFromJsonAsync<T>(); } catch (System.Text.Json.JsonException) { }
                return model == null ? Reply(400, "The request body is missing or not valid JSON.")
                    : Invalid(model) ?? handle(model, caller);
            });
        void Get(string path, bool anonymous, Func<IQueryCollection, HttpContext, IResult> handle) =>
            api.MapGet(path, (HttpContext c) => s.Caller(c.Request.Headers.Authorization) == null && !anonymous
                ? Reply(401, "Please sign in again.") : handle(c.Request.Query, c));

        IResult SignIn(Profile p, LoginModel m)
        {
            p.IP = m.IP ?? p.IP;
            p.Country = m.Country ?? p.Country;
            p.Language = m.Language ?? p.Language;
            s.SaveDevice(p, m.DeviceId, m.DeviceName, m.OsVersion, m.DeviceIdiom);
            return Json(new LoginResponse { Token = s.NewToken(p), IsSuccess = true, Message = "Signed in." });
        }
        IResult ProfileReply(string email, bool launch)
        {
            if (Invalid(new GetProfileModel { Email = email, IsLaunch = launch }) is { } bad)
                return bad;
            var p = s.Find(email);
            if (p == null)
                return Reply(404, "No profile for this email.");
            if (launch)
            {
                p.LastLaunch = now();
                p.TotalLaunches++;
            }
            return Json(s.ProfileResponse(p));
        }

        Body<RegisterModel>("POST", "auth/register", true, (m, _) =>
            s.Find(m.Email) != null ? Reply(400, "An account with this email already exists.")
                : SignIn(s.AddProfile(m.Email, m.Password, m.FullName, "email"), m));
        Body<LoginModel>("POST", "auth/login", true, (m, _) =>
        {
            var p = s.Find(m.Email);
            if (p == null)
                return Reply(400, "No account with this email.");
            return p.Password != m.Password ? Reply(401, "Wrong password.") : SignIn(p, m);
        });
        Body<LoginWithProviderModel>("POST", "auth/loginWithProvider", true, (m, _) =>
        {
            var p = s.Find(m.Email) ?? s.AddProfile(m.Email, m.Password, m.FullName, m.Provider);
            p.LoginProvider = m.Provider;
            p.PictureUrl = m.PictureUrl ?? p.PictureUrl;
            if (!string.IsNullOrEmpty(m.AppleUserId))
                s.ProviderUsers[m.AppleUserId] = p;
            return SignIn(p, m);
        });
        Body<ChangePasswordModel>("PUT", "auth/changePassword", true, (m, _) =>
        {
            var p = s.Find(m.Email);
            if (p == null)
                return Reply(400, "No account with this email.");
            if (p.Password != m.CurrentPassword)
                return Reply(401, "The current password is wrong.");
            p.Password = m.NewPassword;
            return Reply(200, "Password changed.");
        });
        Body<UserEmailModel>("DELETE", "auth/delete", false, (m, caller) =>
        {
            if (!BackendStore.Same(caller.Email, m.Email))
                return Reply(403, "Only the signed-in account can be deleted.");
            s.RemoveProfile(caller);
            return Reply(200, "Account deleted.");
        });
        Get("auth/clientinfo", true, (q, c) =>
            Reply(200, $"IP: {c.Connection.RemoteIpAddress}; User-Agent: {c.Request.Headers.UserAgent}"));

        Get("profile", false, (q, _) => ProfileReply(q["email"], false));
        Get("profile/onAppLaunch", false, (q, _) => ProfileReply(q["email"], true));
        Body<UpdateProfileModel>("PUT", "profile", false, (m, _) =>
        {
            var p = s.Find(m.Email);
            if (p == null)
                return Reply(404, "No profile for this email.");
            p.FullName = m.FullName ?? p.FullName;
            p.IP = m.IP ?? p.IP;
            p.Country = m.Country ?? p.Country;
            p.Language = m.Language ?? p.Language;
            s.SaveDevice(p, m.DeviceId, m.DeviceName, m.OsVersion, m.DeviceIdiom);
            return Json(s.ProfileResponse(p));
        });
        Get("profile/byAppleUserId", true, (q, _) =>
            s.ProviderUsers.TryGetValue(q["appleUserId"].ToString(), out var p)
                ? Json(new ProfilePartResponse { FullName = p.FullName, Email = p.Email })
                : Reply(404, "No account for this provider user id."));
        Body<UserEmailModel>("POST", "profile/sendPassword", true, (m, _) =>
        {
            var p = s.Find(m.Email);
            if (p == null)
                return Reply(404, "No account with this email.");
            s.Mail(p.Email, "Your password", $"Your password is: {p.Password}");
            return Reply(200, "The password was sent to your email.");
        });
        Body<NewPaymentModel>("POST", "profile/payment", false, (m, _) =>
        {
            var payment = JsonConvert.DeserializeObject<Payment>(JsonConvert.SerializeObject(m));
            payment.Id = s.NewId();
            s.Payments.Add(payment);
            var p = s.Find(m.Email);
            var deviceExists = p != null && s.Devices.Any(d => d.ProfileId == p.ProfileId && d.DeviceId == m.DeviceId);
            return Json(new PaymentResponse { Email = m.Email, IsDeviceExists = deviceExists, IsSuccess = true, Message = "Payment saved." });
        });
        Body<CertificateModel>("POST", "profile/certificate", false, (m, _) =>
        {
            var png = CertificateImage.Png(m.UserName, m.ExamName, m.Date ?? now().ToString("yyyy-MM-dd"));
            return Json(new CertificateResponse { Base64Image = Convert.ToBase64String(png) });
        });
        Body<AppInfoModel>("POST", "profile/setRequiredAppVersion", false, (m, _) =>
        {
            s.AppInfo = new AppInfo
            {
                Id = s.NewId(), AndroidRequiredVersion = m.AndroidRequiredVersion,
                iOSRequiredVersion = m.iOSRequiredVersion, ReasonDescription = m.ReasonDescription, CreatedAt = now(),
            };
            return Reply(200, "Required app versions set.");
        });

        Get("library/exam", false, (q, _) =>
        {
            string exam = q["examName"], version = q["version"];
            if (Invalid(new ExamNameModel { ExamName = exam }) is { } bad)
                return bad;
            var e = s.Library.LastOrDefault(x => x.ExamName == exam && (string.IsNullOrEmpty(version) || x.Version == version));
            return e == null ? Reply(404, $"No library for exam {exam}.") : Json(new LibraryResponse
            {
                Content = e.Content, ExamName = e.ExamName, Url = e.Url, CreatedAt = e.CreatedAt,
                AutorEmail = e.Author, Version = e.Version, IsSuccess = true,
            });
        });
        Body<UpdateLibraryModel>("POST", "library/update", false, (m, caller) =>
        {
            s.Library.RemoveAll(x => x.ExamName == m.ExamName && x.Version == m.Version);
            s.Library.Add(new ExamContent
            {
                Id = s.NewId(), ExamName = m.ExamName, Url = m.Url, Content = m.Content,
                Author = m.AuthorEmail ?? caller.Email, CreatedAt = m.CreatedAt ?? now(), Version = m.Version,
            });
            return Reply(200, $"Library {m.ExamName} version {m.Version} saved.");
        });

        Body<QuestionFeedbackModel>("POST", "feedback/question", false, (m, _) =>
        {
            var f = JsonConvert.DeserializeObject<QuestionFeedback>(JsonConvert.SerializeObject(m));
            f.Id = s.NewId();
            f.SubmittedAt = now();
            s.QuestionFeedbacks.Add(f);
            return Reply(200, "Thank you for the feedback.");
        });
        Body<ContactUsModel>("POST", "feedback/contactUs", false, (m, _) =>
        {
            s.ContactMessages.Add(m);
            s.Mail("support", $"Message from {m.Email}",
                $"{m.Message}{Environment.NewLine}({m.Manufacturer}, {m.DeviceName}, {m.DeviceId}, {m.OsVersion}, {m.DeviceIdiom}, app {m.AppVersion})");
            return Reply(200, "Your message was sent.");
        });
        Body<QuestionReviewModel>("POST", "feedback/reviewQuestion", false, (m, _) =>
        {
            var found = s.QuestionFeedbacks.Where(f => f.FullNumber == m.FullNumber && f.ExamName == m.ExamName
                && BackendStore.Same(f.UserEmail, m.UserEmail)).ToList();
            if (found.Count == 0)
                return Reply(404, "No such question feedback.");
            foreach (var f in found)
            {
                f.IsReviewed = m.IsReviewed;
                f.ReviewedAt = m.ReviewedAt ?? now();
                f.ReviewComment = m.ReviewComment;
            }
            return Reply(200, $"{found.Count} feedback(s) reviewed.");
        });
        // The client sends this GET with a JSON string body, which is not read.
        Get("feedback/getQuestionFeedbacks", false, (q, _) =>
        {
            string exam = q["exam"];
            var list = s.QuestionFeedbacks.Where(f => string.IsNullOrEmpty(exam) || f.ExamName == exam).ToList();
            return Json(new QuestionFeedbackResponse(true, $"{list.Count} feedback(s).") { QuestionFeedbacks = list });
        });
    }
}

/// <summary>A started stand-in backend: its base API URL, its data, and Dispose to stop it.</summary>
public sealed class RunningBackend(WebApplication app, string apiUrl, BackendStore store) : IAsyncDisposable, IDisposable
{
    public WebApplication App => app;
    public string ApiUrl => apiUrl;
    public BackendStore Store => store;

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }

    public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();
}
