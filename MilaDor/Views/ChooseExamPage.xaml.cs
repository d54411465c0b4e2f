/*
 * Lets the user pick one exam from a fixed list and then prepares the app for it. Every page
 * instance binds to one static ChooseExamViewModel, so the exam list and its selection outlive any
 * single page. OnAppearing clears the selection, Exam_Tapped keeps at most one exam selected and
 * updates IsContinueEnabled, and ContinueButton_Clicked reads the selected exam to pass its code
 * name to InitActiveExam. InitActiveExam syncs with the backend when needed, stores the active
 * exam and switches the theme before the library page is loaded. The nested view models raise
 * change notifications for their derived display properties whenever the flag those properties
 * depend on changes.
 */
using System;
using System.Collections.Generic;
using MilaDor.Services;
using MilaDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MilaDor.Models;
using LearnAzureApp.Views.Startup;
using Xamarin.Essentials;

namespace MilaDor.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChooseExamPage : ContentPage
	{
		/// <summary>
		/// Created once, when the page type is first used, so the exam set chosen in the view
		/// model's constructor from App.IsAWS is fixed from then on and shared by every
		/// ChooseExamPage.
		/// </summary>
		public static ChooseExamViewModel ViewModel { get; } = new ChooseExamViewModel();

		/// <summary>
		/// Set only after the iOS notifications popup has been shown, so that popup appears at most
		/// once per page instance.
		/// </summary>
		private bool _isNotificationsShown;
		/// <summary>
		/// Makes the push-segment call in OnAppearing run on the first appearance only, unless
		/// App.IsDebug forces it every time.
		/// </summary>
		private bool _isPushTagChecked;

		public ChooseExamPage ()
		{
			InitializeComponent ();
			BindingContext = ViewModel;

			// Small screens, and devices not detected as iPhone X or later, get a top margin on
			// the root panel: 20 on Android and 50 on every other platform.
			if (Utils.IsScreenHeightLess(800) || !Utils.IsIPhoneXorLater()) {
				_rootPanel.Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0, 20, 0, 0)
				                                                             : new Thickness(0, 50, 0, 0);
			}
		}

		[HandleExceptionsAlert]
		protected override void OnAppearing()
		{
			base.OnAppearing();
			PremiumAccess.ResetCacheFlags();
			// Each appearance starts with nothing selected, so a user returning to this page must
			// pick an exam again.
			ViewModel.Exams.ForEach(e => e.IsSelected = false);
			// Price loading runs on a background task and is not awaited, so showing the page does
			// not wait for it.
			Task.Run(() => { return BuyExamPopup.InitPrices(); });

			if (!_isPushTagChecked || App.IsDebug) {
				_isPushTagChecked = true;
				StorageNotifications.EnsureUserSegmentSetForPushes();
			}
		}

		/// <summary>
		/// Returns true once the exam is stored as active and the theme is switched, or false after
		/// showing an error alert. ContinueButton_Clicked stops navigating on false.
		/// </summary>
		public static async Task<bool> InitActiveExam(string examCodeName)
		{
			// The busy flag is restored to its earlier value rather than cleared, so a caller that
			// had already set IsBusy keeps it set after this returns.
			var wasBusy = ViewModel.IsBusy;
			try {
				// The backend sync runs only until ApiService reports it is synced; after that,
				// choosing another exam skips it and goes straight to storing the active exam.
				if (!ApiService.SyncedWithBackend) {
					ViewModel.IsBusy = true;
					await ApiService.OnAppLaunch(false);
					AC.SetUserId(StorageUsers.Me.email);
				}
				
				StorageUsers.SetActiveExam(examCodeName);
				// The theme is switched from StorageUsers.ActiveExam after SetActiveExam, so this
				// line depends on that setter having run first.
				Theme.SwitchTheme(StorageUsers.ActiveExam);

				AC.TrackChooseExam(examCodeName);
				// Clearing this flag after every exam change makes the stored learning content
				// count as not loaded for the newly chosen exam.
				LearnStorage.IsLoaded = false;
				return true;
			} catch (Exception ex) {
				await App.ErrorAsync($"Unable to initialize choose exam page - {ex.Message}",
				                     "Oops!", "OK", ex);
				return false;
			} finally {
				ViewModel.IsBusy = wasBusy;
			}
		}

		[HandleExceptions]
		private void ChooseYourExam_Tapped(object sender, EventArgs e)
		{
			AppShell.Goto<WelcomePage>();
		}

		/// <summary>
		/// Goes ahead only when an exam is selected and the device is online or the user has
		/// premium access. It then runs InitActiveExam and the payment check, may show the iOS
		/// notifications popup, and otherwise opens the loading page.
		/// </summary>
		public async void ContinueButton_Clicked(object sender, EventArgs e)
		{
			try {
				if (!ViewModel.IsContinueEnabled) return;
				// Being offline blocks this step only for users without premium access; premium
				// users go on without a connection.
				if (!OfflinePopup.CheckInternet(true) && !PremiumAccess.HasPremiumAccess()) {
					await App.AlertAsync("Try again when internet connection appeared. " + Environment.NewLine +
					                      "NOTE: offline access to the app is available for Premium Users", "Information", "OK");
					return;
				}
				
				ViewModel.IsBusy = true;
				var activeExam = ViewModel.Exams.FirstOrDefault(ex => ex.IsSelected);
				// Returning here still runs the finally block, so IsBusy is cleared on every exit
				// path.
				if(activeExam == null) return;

				if (!await InitActiveExam(activeExam.CodeName)) return;
				// The payment check runs on a background thread but is awaited, so navigation
				// waits until it finishes.
				await Task.Run(() => { StoragePurchases.EnsurePaymentSavedOnServer(activeExam.CodeName); });

				// On iOS with notifications off, the first tap shows the popup and returns without
				// navigating. Because the flag is then set, a second tap skips this block and
				// opens the loading page.
				if (Device.RuntimePlatform == Device.iOS && 
					!_isNotificationsShown && 
					!PlatformDelegates.CheckNotifications()) {
					
					await EnableNotificationsPopup.Show();
					_isNotificationsShown = true;
					return;
				}
				
				await LoadingContentPopup.Show("Loading...");
				AppShell.Goto<LoadLibraryPage>();
			} catch (Exception ex) {
				// Uses the non-awaited App.Error, so the finally block clears IsBusy without
				// waiting for the alert to close.
				App.Error($"Unable to go to next page - {ex.Message}", "Oops!", "OK", null);
			} finally {
				ViewModel.IsBusy = false;
			}
		}

		/// <summary>
		/// A tapped tile's binding context is the Exam it shows. Coming-soon exams are never
		/// selected; tapping one shows either a wait notice, if all exams are bought, or the
		/// purchase popup.
		/// </summary>
		private async void Exam_Tapped(object sender, EventArgs args)
		{
			try {
				var tappedBindingContext = (sender as BindableObject)?.BindingContext as ChooseExamViewModel.Exam;

				if (tappedBindingContext.IsComingSoon) {
					if (PremiumAccess.IsBoughtAllExams()) {
						await App.AlertAsync($"You will have access to {tappedBindingContext.CodeName} exam once it will be released." +
						                     "\nPlease wait.", "Congratulations!", "OK");
					} else {
						await BuyExamPopup.Show(PremiumFeature.Profile, false, true);
					}
				} else {
					foreach (var exam in ViewModel.Exams) {
						if (ReferenceEquals(exam, tappedBindingContext)) {

							if (!tappedBindingContext.IsComingSoon) {
								exam.IsSelected = !exam.IsSelected;
							}
						} else {
							exam.IsSelected = false;
						}
					}

					ViewModel.IsContinueEnabled = ViewModel.Exams.Any(e => e.IsSelected);
				}
			} catch (Exception ex) {
				await App.ErrorAsync("Unable to select exam\n" + ex.Message, "Oops!", "OK", ex);
			}
		}
	}

    /// <summary>
    /// Holds the exam list for the page and the Continue button state. The list is filled once in
    /// the constructor, before any view binds to it.
    /// </summary>
    public class ChooseExamViewModel : ViewModelBase {
        List<Exam> _exams = new List<Exam>();
        public List<Exam> Exams {
            get => _exams;
            set {
                // List equality is by reference here, so assigning the same list instance raises
                // no notification, even if its contents changed.
                if (Equals(_exams, value))
                    return;

                _exams = value;
                OnPropertyChanged();
            }
        }

        bool _isContinueEnabled;
        public bool IsContinueEnabled {
            get => _isContinueEnabled;
            set {
                if (_isContinueEnabled == value)
                    return;

                _isContinueEnabled = value;
                // ButtonOpacity is computed from this flag, so its change is raised here too;
                // otherwise the button would keep its old opacity.
                OnPropertyChanged(nameof(ButtonOpacity));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Full opacity when Continue is enabled and half when it is disabled.
        /// </summary>
        public double ButtonOpacity => IsContinueEnabled ? 1D : 0.5D;

        /// <summary>
        /// Exactly one of the two fill methods runs, chosen by App.IsAWS when the static ViewModel
        /// is created.
        /// </summary>
        public ChooseExamViewModel() {
            if (App.IsAWS) {
                FillAwsExams();
                return;
            }

            FillAzureExams();
        }

        void FillAzureExams() {
            // Items are added straight into the list, which raises no collection-change
            // notification; this is fine because it runs before binding.
            Exams.Clear();
            // In most entries, BeginTitle + TitleKeyword + EndTitle spells Title without the <i>
            // tags, and TitleKeywordColor belongs to the middle part. For example, "Microsoft
            // Azure " + "Fundamentals" + "" gives the first entry.
            Exams.Add(new Exam { Title = "Microsoft Azure <i>Fundamentals</i>", CodeName = "AZ-900", Image = "choose_az900", BeginTitle = "Microsoft Azure ", TitleKeyword = "Fundamentals", TitleKeywordColor = Theme.AZ900Color, EndTitle = "",IsUpdated = true });
            Exams.Add(new Exam { Title = "Microsoft Azure <i>Administrator</i>", CodeName = "AZ-104", Image = "choose_az104", BeginTitle = "Microsoft Azure ", TitleKeyword = "Administrator", TitleKeywordColor = Theme.AZ104Color, EndTitle = "",IsUpdated = true });
            Exams.Add(new Exam { Title = "<i>Developing</i> Solutions for Microsoft Azure", CodeName = "AZ-204", Image = "choose_az204", BeginTitle = "", TitleKeyword = "Developing Solutions ", TitleKeywordColor = Theme.AZ204Color, EndTitle = " for Microsoft Azure",IsUpdated = true });
            Exams.Add(new Exam { Title = "Designing Microsoft Azure <i>Infrastructure</i> Solutions", CodeName = "AZ-305", Image = "choose_az305", BeginTitle = "Designing Microsoft Azure ", TitleKeyword = "Infrastructure Solutions", TitleKeywordColor = Theme.AZ305Color, EndTitle = "" });
            Exams.Add(new Exam { Title = "Designing and Implementing Microsoft <i>DevOps</i> Solutions", CodeName = "AZ-400", Image = "choose_az400", BeginTitle = "Designing and Implementing Microsoft ", TitleKeyword = "DevOps Solutions", TitleKeywordColor = Theme.AZ400Color, EndTitle = "" });
            Exams.Add(new Exam { Title = "Microsoft Azure <i>Security</i> Technologies", CodeName = "AZ-500", Image = "choose_az500", BeginTitle = "Microsoft Azure ", TitleKeyword = "Security Technologies", TitleKeywordColor = Theme.AZ500Color, EndTitle = "" });
            Exams.Add(new Exam { Title = "Microsoft Azure Data Fundamentals", CodeName = "DP-900", Image = "choose_dp900" , IsNew = true, BeginTitle = "Microsoft Azure ", TitleKeyword = "Data Fundamentals", TitleKeywordColor = Theme.DP900Color, EndTitle = "" });
            Exams.Add(new Exam { Title = "Data Engineering on Microsoft Azure", CodeName = "DP-203", Image = "choose_dp203", IsNew = false, BeginTitle = "", TitleKeyword = "Data Engineering ", TitleKeywordColor = Theme.DP203Color, EndTitle = " on Microsoft Azure" });


            Exams.Add(new Exam { Title = "Microsoft Azure AI Fundamentals", CodeName = "AI-900", Image = "choose_ai900", IsNew = false, BeginTitle = "Microsoft Azure ", TitleKeyword = "AI Fundamentals", TitleKeywordColor = Theme.AI900Color, EndTitle = "" });
            Exams.Add(new Exam { Title = "Designing and Implementing a Microsoft Azure AI Solution", CodeName = "AI-102", Image = "choose_ai900", IsNew = true, BeginTitle = "Microsoft Azure ", TitleKeyword = "", TitleKeywordColor = Theme.AI900Color, EndTitle = "" });
            Exams.Add(new Exam { Title = "Microsoft Security, Compliance, and Identity Fundamentals", CodeName = "SC-900", Image = "choose_sc900", IsNew = true, BeginTitle = "", TitleKeyword = "Security", TitleKeywordColor = Theme.SC900Color, EndTitle = ", Compliance, and Identity Fundamentals" });
        }

        /// <summary>
        /// There is no Clear call here, but the field initializer already leaves the list empty
        /// before the constructor runs.
        /// </summary>
        void FillAwsExams() {
            Exams.Add(new Exam { Title = "AWS Certified Cloud Practitioner", CodeName = "CLF-C02", Image = "choose_clf_c01", BeginTitle = "AWS Certified ", TitleKeyword = "Cloud Practitioner", TitleKeywordColor = Theme.AZ900Color, EndTitle = "",IsUpdated = true });
            Exams.Add(new Exam { Title = "AWS Certified Solutions Architect - Associate", CodeName = "SAA-C03", Image = "choose_saa_c03", BeginTitle = "AWS Certified ", TitleKeyword = "Solutions Architect", TitleKeywordColor = Theme.AZ104Color, EndTitle = " Associate" });
            Exams.Add(new Exam { Title = "AWS Certified Developer - Associate", CodeName = "DVA-C02", Image = "choose_dva_c02", BeginTitle = "AWS Certified ", TitleKeyword = "Developer ", TitleKeywordColor = Theme.AZ204Color, EndTitle = " Associate" });
            // This entry does not set TitleKeywordColor, so that property keeps the default Color
            // value.
            Exams.Add(new Exam { Title = "AWS Certified Solutions Architect Professional", CodeName = "SAP-C02", Image = "choose_sap_c02", BeginTitle = "AWS Certified ", TitleKeyword = "Solutions Architect", EndTitle = " Professional", IsNew = true });
            Exams.Add(new Exam { Title = "AWS Certified DevOps Engineer Professional", CodeName = "DOP-C02", Image = "choose_dop_c02", BeginTitle = "AWS Certified ", TitleKeyword = "DevOps Engineer", TitleKeywordColor = Theme.AZ204Color, EndTitle = " Professional", IsNew = true });
            Exams.Add(new Exam { Title = "AWS Certified SysOps Administrator Associate", CodeName = "SOA-C02", Image = "choose_dop_c02", BeginTitle = "AWS Certified ", TitleKeyword = "SysOps Administrator", TitleKeywordColor = Theme.AZ204Color, EndTitle = " Associate", IsNew = true });
        }

        

        /// <summary>
        /// One selectable exam tile. The setters skip unchanged values and raise notifications for
        /// the derived BorderColor, BlockBackground and Padding when their source flag changes.
        /// </summary>
        public class Exam : ViewModelBase {
            bool _isSelected;
            public bool IsSelected {
                get => _isSelected;
                set {
                    if (_isSelected == value)
                        return;

                    _isSelected = value;
                    // BorderColor and BlockBackground both derive from IsSelected, so both are
                    // raised along with it to redraw the tile.
                    OnPropertyChanged(nameof(BorderColor));
                    OnPropertyChanged(nameof(BlockBackground));
                    OnPropertyChanged();
                }
            }

            public Color BorderColor => IsSelected ? Color.FromHex("#22C0FF") : Color.White;

            public Color BlockBackground => IsSelected ? Color.FromHex("#C5EEFF") : Color.White;

            /// <summary>
            /// Coming-soon tiles get a negative padding of -1 on every side, and the others get 1.
            /// </summary>
            public Thickness Padding => IsComingSoon ? new Thickness(-1,-1,-1,-1) : new Thickness(1,1,1,1);

            ImageSource _image;
            public ImageSource Image {
                get => _image;
                set {
                    if (Equals(_image, value))
                        return;

                    _image = value;
                    OnPropertyChanged();
                }
            }

            string _codeName;
            public string CodeName {
                get => _codeName; 
                set {
                    // Ordinal comparison treats values differing only in case or culture as
                    // different, so such a change still raises a notification.
                    if (string.Equals(_codeName, value, StringComparison.Ordinal)) 
                        return; 
                    
                    _codeName = value; 
                    OnPropertyChanged(); 
                }
            }
            
            bool _isComingSoon;
            public bool IsComingSoon {
                get => _isComingSoon; 
                set {
                    if (_isComingSoon == value) 
                        return; 
                    
                    _isComingSoon = value; 
                    // Padding derives from IsComingSoon and is raised with it.
                    OnPropertyChanged(nameof(Padding));
                    OnPropertyChanged(); 
                }
            }

            bool _isNew;
            public bool IsNew {
                get => _isNew; 
                set {
                    if (_isNew == value) 
                        return; 
                    
                    _isNew = value; 
                    OnPropertyChanged(); 
                }
            }

            bool _isUpdated;
            public bool IsUpdated {
                get => _isUpdated; 
                set {
                    if (_isUpdated == value) 
                        return; 
                    
                    _isUpdated = value; 
                    OnPropertyChanged(); 
                }
            }

            string _beginTitle;
            public string BeginTitle {
                get => _beginTitle; 
                set {
                    if (string.Equals(_beginTitle, value, StringComparison.Ordinal)) 
                        return; 
                    
                    _beginTitle = value; 
                    OnPropertyChanged(); 
                }
            }
            
            string _titleKeyword;
            public string TitleKeyword {
                get => _titleKeyword; 
                set {
                    if (string.Equals(_titleKeyword, value, StringComparison.Ordinal)) 
                        return; 
                    
                    _titleKeyword = value; 
                    OnPropertyChanged(); 
                }
            }
            
            Color _titleKeywordColor;
            public Color TitleKeywordColor {
                get => _titleKeywordColor; 
                set {
                    if (_titleKeywordColor == value) 
                        return;
                    
                    _titleKeywordColor = value;
                    
                    OnPropertyChanged();
                }
            }

            string _endTitle;
            public string EndTitle {
                get => _endTitle;
                set {
                    if (string.Equals(_endTitle, value, StringComparison.Ordinal)) 
                        return; 
                    
                    _endTitle = value; 
                    OnPropertyChanged(); 
                }
            }
        }
    }
}
