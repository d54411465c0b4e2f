/*
 * Resource dictionary whose build-compiled XAML resources are loaded by InitializeComponent during
 * construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class AwsMainTheme : ResourceDictionary
	{
		public AwsMainTheme()
		{
			InitializeComponent();
		}
	}
}
