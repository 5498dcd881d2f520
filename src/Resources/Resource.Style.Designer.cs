#pragma warning disable 1591

namespace institute {
	public partial class Resource {
		
		public partial class Style {
			
			public const int AppCompatAlertDialogStyle = 2131820544;
			
			public const int ThemeDialogAlert = 2131820545;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
