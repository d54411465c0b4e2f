/*
 * Tabbed page built from XAML that reacts whenever the selected tab changes.
 */
using Xamarin.Forms;

namespace MilaDor.Views
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class UWPMainPage : TabbedPage
    {
        public UWPMainPage ()
        {
            InitializeComponent ();
            // Subscribing after InitializeComponent means tab setup from the XAML does not raise
            // this handler.
            this.CurrentPageChanged += UWPMainPage_CurrentPageChanged;
        }

        private void UWPMainPage_CurrentPageChanged (object sender,
            System.EventArgs e)
        {
            // Runs only when a tab other than the first is selected.
            if (this.Children [0] != this.CurrentPage) {
                // Throws if the page has fewer than two tabs.
                var page = this.Children [1];
                var current = this.CurrentPage;
            }
        }
    }
}
