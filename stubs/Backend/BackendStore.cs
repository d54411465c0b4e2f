// Stand-in replacement for the app's server, which is not in the repository: the data it keeps,
// in memory only.
using System.Security.Cryptography;
using LearnAzureBackend.Models;
using LearnAzureBackend.Requests;
using LearnAzureBackend.Responses;

namespace MilaDor.Backend;

/// <summary>
/// Everything the stand-in backend holds. The server handles one request at a time, so tests may
/// read these lists between their calls.
/// </summary>
public class BackendStore
{
    int lastId;

    public List<Profile> Profiles { get; } = new();
    public List<UserDevice> Devices { get; } = new();
    public List<Payment> Payments { get; } = new();
    public List<QuestionFeedback> QuestionFeedbacks { get; } = new();
    public List<ContactUsModel> ContactMessages { get; } = new();
    /// <summary>Exam contents as given to library/update, the latest last.</summary>
    public List<ExamContent> Library { get; } = new();
    /// <summary>The required app versions as last set by setRequiredAppVersion.</summary>
    public AppInfo AppInfo { get; set; } = new();
    /// <summary>Bearer token to the account it was issued to.</summary>
    public Dictionary<string, Profile> Tokens { get; } = new();
    /// <summary>Provider user id (as sent to loginWithProvider) to the account.</summary>
    public Dictionary<string, Profile> ProviderUsers { get; } = new();
    /// <summary>The mails it would have sent; each is also printed.</summary>
    public List<string> Mails { get; } = new();

    public int NewId() => ++lastId;

    public static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

    public Profile Find(string email) => Profiles.FirstOrDefault(p => Same(p.Email, email));

    public Profile AddProfile(string email, string password, string fullName, string provider)
    {
        var p = new Profile
        {
            ProfileId = NewId(), Email = email.Trim().ToLowerInvariant(), Password = password,
            FullName = fullName?.Trim(), DateRegistered = DateTime.UtcNow, LoginProvider = provider,
        };
        Profiles.Add(p);
        return p;
    }

    public void RemoveProfile(Profile p)
    {
        Profiles.Remove(p);
        Devices.RemoveAll(d => d.ProfileId == p.ProfileId);
        foreach (var t in Tokens.Where(t => t.Value == p).ToList())
            Tokens.Remove(t.Key);
        foreach (var a in ProviderUsers.Where(a => a.Value == p).ToList())
            ProviderUsers.Remove(a.Key);
    }

    public string NewToken(Profile p)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        Tokens[token] = p;
        p.Token = token;
        return token;
    }

    public Profile Caller(string authorization) =>
        authorization?.StartsWith("Bearer ") == true && Tokens.TryGetValue(authorization[7..].Trim(), out var p) ? p : null;

    /// <summary>Creates or updates the account's device with the request's device fields.</summary>
    public void SaveDevice(Profile p, string deviceId, string name, string osVersion, string idiom)
    {
        if (string.IsNullOrEmpty(deviceId))
            return;
        var d = Devices.FirstOrDefault(x => x.ProfileId == p.ProfileId && x.DeviceId == deviceId);
        if (d == null)
            Devices.Add(d = new UserDevice { Id = NewId(), ProfileId = p.ProfileId, DeviceId = deviceId });
        d.DeviceName = name ?? d.DeviceName;
        d.OsVersion = osVersion ?? d.OsVersion;
        d.DeviceIdiom = idiom ?? d.DeviceIdiom;
    }

    public ProfileResponse ProfileResponse(Profile p) => new()
    {
        Profile = p,
        Payments = Payments.Where(x => Same(x.Email, p.Email)).ToList(),
        Devices = Devices.Where(d => d.ProfileId == p.ProfileId).ToList(),
        ExamVersions = Library.GroupBy(e => e.ExamName)
            .Select(g => new ExamVersion { ExamName = g.Key, Version = g.Last().Version }).ToList(),
        AppInfo = AppInfo,
        IsSuccess = true,
        Message = "OK",
    };

    public void Mail(string to, string subject, string body)
    {
        var text = $"[mail, not sent] To: {to}{Environment.NewLine}Subject: {subject}{Environment.NewLine}{body}";
        Mails.Add(text);
        Console.WriteLine(text);
    }
}
