/*
 * Xamarin.Forms content page, compiled from its XAML at build time, whose constructor builds the
 * declared layout.
 */
using System;
using MilaDor.DAL;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor.Views.Startup
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class NotificationTestPage : ContentPage
    {
        public NotificationTestPage ()
        {
            // Creates the controls declared in the XAML; nothing on the page exists before this
            // call.
            InitializeComponent ();
        }

        void RecurlyTest ()
        {
          
        }

        void TestButton_Clicked(object sender, System.EventArgs e)
        {

        }
    }
}
