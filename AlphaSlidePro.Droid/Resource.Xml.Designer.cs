#pragma warning disable 1591

namespace AlphaSlidePro.Droid {
	
	
	/// <summary>
	///  
	///     A collection of all resources to enable lookups and resolutions from inside
	///     XAML markup files. Generated based on the resources found in this particular
	///     Xamarin mobile application.
	///     
	///     Tip: Whenever a new resource is added (got resolved), make sure to fully
	///     re-compile and start the emulator to have the new resource reference become
	///     part of this hierarchy. This is a compile time process. As such, when
	///     including resources from libraries, this process needs to be repeated.
	///  
	/// </summary>
	public partial class Resource {
		
		public partial class Styleable {
			
			private Styleable() {
			}
		}
		
		
		public partial class Xml {
			
			// aapt resource value: 0x7F0E0000
			public const int image_share_filepaths = 2131820544;
			
			// aapt resource value: 0x7F0E0001
			public const int standalone_badge = 2131820545;
			
			// aapt resource value: 0x7F0E0002
			public const int standalone_badge_gravity_bottom_end = 2131820546;
			
			// aapt resource value: 0x7F0E0003
			public const int standalone_badge_gravity_bottom_start = 2131820547;
			
			// aapt resource value: 0x7F0E0004
			public const int standalone_badge_gravity_top_start = 2131820548;
			
			// aapt resource value: 0x7F0E0005
			public const int standalone_badge_offset = 2131820549;
			
			// aapt resource value: 0x7F0E0006
			public const int xamarin_essentials_fileprovider_file_paths = 2131820550;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
