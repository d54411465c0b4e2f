#pragma warning disable 1591

namespace MilaDor.Droid {
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.99")]
	public partial class Resource {
		
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Styleable
		{
			private Styleable()
			{
			}
		}

		public class Xml
		{
			public const int image_share_filepaths = 2131886080;
			public const int standalone_badge = 2131886081;
			public const int standalone_badge_gravity_bottom_end = 2131886082;
			public const int standalone_badge_gravity_bottom_start = 2131886083;
			public const int standalone_badge_gravity_top_start = 2131886084;
			public const int standalone_badge_offset = 2131886085;
			public const int xamarin_essentials_fileprovider_file_paths = 2131886086;

			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml()
			{
			}
		}

		public partial class Drawable
		{
			public const int ic_push_notification_simple = 2131230720;
		}

		public partial class Layout
		{
			public const int Tabbar = 2131427328;
			public const int Toolbar = 2131427329;
		}

		public partial class Raw
		{
			public const int notification = 2131689472;
		}

		public partial class Style
		{
			public const int MainTheme = 2131755008;
		}
	}
}
