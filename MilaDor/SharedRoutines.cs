/*
 * Static helpers for copying to the clipboard, sharing the store links and opening a URL. Each
 * helper catches its own exceptions, so callers never see them: the clipboard helper logs failures
 * and the others show an error alert.
 */
using MilaDor.DAL;
using MilaDor.Models;
using MilaDor.Services;
using MilaDor.Views;
using RestSharp;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MilaDor
{
	public static class SharedRoutines
	{
		async static void InThread(Action Do)
		{
			await System.Threading.Tasks.Task.Run(() => { Do(); });
		}

		public const string SupportUsUrl = "https://studyapp.example/SupportUs";

		public static async Task CopyToClipboard(string text)
		{
			try
			{
				await Clipboard.SetTextAsync(text);

				// The clipboard is read back so the alert shows what it actually holds after the
				// write.
				string selText = await Clipboard.GetTextAsync();
				App.Alert(selText, "Copied to clipboard");
			}
			catch(Exception exc)
			{
				Logger.Error( exc, "CopyToClipboard");
			}
		}

		public static async Task ShareAppstoreUrl()
		{
			try
			{
				await Share.RequestAsync(new ShareTextRequest
				{
					Text = $"Improve skills. Get Certified. Boost your career with {App.AppName} app."
					+ Environment.NewLine + Environment.NewLine
					+ $"Download for your iPhone/iPad: " + App.AppStoreUrl
					+ Environment.NewLine + Environment.NewLine
					+ $"Download for your Android device: " + App.GooglePlayUrl
				});
			}
			catch (Exception ex)
			{
				App.Error("Something went wrong - " + ex.Message, "Oops!");
			}

		}

		public static async Task OpenUrlCrossPlatform(string url, string title = "")
		{
			try
			{
				// Returns before any launch when the connectivity check fails.
				if (!OfflinePopup.CheckInternet(true)) return;

				if (string.IsNullOrEmpty(title)) title = url;

				// On iOS the URL goes to the system launcher. Every other platform shows it in the
				// in-app WebPage with the title, which defaults to the URL itself.
				if (Device.RuntimePlatform == Device.iOS)
				{
					await Launcher.OpenAsync(url);
				}
				else
				{
					WebPage.Show(url, title, false);
				}
			}
			catch (Exception exc)
			{
				App.Error("Unable to open url - " + exc.Message, "Oops!");
			}
		}
	}
}
