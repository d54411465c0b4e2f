/*
 * After a passed exam or practice test, asks the user to leave a store review or share the app.
 * Each call shows at most one prompt, and the review prompt takes precedence over the share
 * prompt. Each prompt is gated by a last-asked time stored on the current user. The answer is
 * written back through StorageUsers and reported to AC. Errors in either flow are caught and shown
 * as an alert instead of propagating.
 */
using MilaDor.DAL;
using MilaDor.Models;
using Plugin.StoreReview;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MilaDor
{
	public class ShareAndReviewAsker
	{
		public static ShareAndReviewAsker Instance { get; } = new ShareAndReviewAsker();

		private ShareAndReviewAsker() { }

		public async Task TrackExamPassed()
		{
			try
			{
				await DoTrackExamPassed();
			}
			catch (Exception exc)
			{
				await App.AlertAsync("Error - " + exc.Message, "Information", "OK");
			}
		}

		private async Task DoTrackExamPassed()
		{
			var feedbackTime = StorageUsers.Me.asked_for_feedback_time;
			var shareTime = StorageUsers.Me.asked_for_sharing_time;
			var exam = StorageUsers.ActiveExamStr;

			// A prompt is due when it was never asked or its stored time is earlier than today.
			// The return after the review prompt keeps both prompts from appearing in one call.
			if (!feedbackTime.HasValue || DateTime.Today > feedbackTime)
			{
				bool review = await App.AskAsync("You just successfully passed the " + exam + " Exam Simulation."
					+ Environment.NewLine + Environment.NewLine
					+ "May you left the review for " + App.AppName + " app?"
					+ Environment.NewLine + "⭐⭐⭐⭐⭐", "Congratulations!", "Ok", "Later");

				if (review)
					CrossStoreReview.Current.OpenStoreReviewPage(App.GetAppId());

				StorageUsers.UpdateFeedbackTime(review, 0, true);
				AC.TrackFeedbackPopupShown(review);
				return;
			}

			if (!shareTime.HasValue || DateTime.Today > shareTime)
			{
				bool share = await App.AskAsync("You just successfully passed the " + exam + " Exam Simulation!"
					+ Environment.NewLine + Environment.NewLine
					+ "May you recommend the app to your friends and help grow our project? 🙏", "Congratulations!", "Yes", "No");

				if (share)
					await SharedRoutines.ShareAppstoreUrl();

				AC.TrackShareAppPopupShown(share);
				StorageUsers.UpdateShareTime(share, 0, true);
			}
		}

		public async Task<bool> TrackTestPassed()
		{
			try
			{
				return await DoTrackTestPassed();
			}
			catch (Exception exc)
			{
				await App.AlertAsync("Error - " + exc.Message, "Information", "OK");
				// Failure returns true, the same result as when a prompt was shown.
				return true;
			}
		}

		private async Task<bool> DoTrackTestPassed()
		{
			var feedbackTime = StorageUsers.Me.asked_for_feedback_time;
			var shareTime = StorageUsers.Me.asked_for_sharing_time;
			int testsPassed = MainRepository.LocalTestsPassed.Count();
			int lastShown = StorageUsers.Me.last_test_number_popup_shown;

			// At least two new passed tests are needed since the last popup. With 5 passed and
			// last shown at 3, the difference is 2 and the checks continue; with 4 passed they
			// stop here.
			if (testsPassed - lastShown < 2)
				return false;

			// The review prompt needs at least 4 passed tests and the share prompt at least 6.
			// With 5 tests and both prompts due, only the review prompt can appear.
			if ((!feedbackTime.HasValue || DateTime.Today > feedbackTime) && testsPassed >= 4)
			{
				bool review = await App.AskAsync("May you left the review for " + App.AppName + " app?"
					+ Environment.NewLine + "⭐⭐⭐⭐⭐", "Congratulations!", "Okay", "Later");

				if (review)
					CrossStoreReview.Current.OpenStoreReviewPage(App.GetAppId());

				StorageUsers.UpdateFeedbackTime(review, testsPassed, false);
				AC.TrackFeedbackPopupShown(review);
				return true;
			}

			if ((!shareTime.HasValue || DateTime.Today > shareTime) && testsPassed >= 6)
			{
				bool share = await App.AskAsync("May you recommend " + App.AppName + " app to your friends to learn together? 🙏",
					"Congratulations!", "Yes", "No");

				if (share)
					await SharedRoutines.ShareAppstoreUrl();

				AC.TrackShareAppPopupShown(share);
				StorageUsers.UpdateShareTime(share, testsPassed, false);
				return true;
			}

			return false;
		}
	}
}
