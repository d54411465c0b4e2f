/*
 * Code-behind for a resource dictionary whose entries come from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaDor
{
    public partial class AzureMainTheme : ResourceDictionary
	{

		public AzureMainTheme()
		{
			// Populates this dictionary from the paired XAML markup.
			InitializeComponent();
		}
    }

}
