#pragma warning disable 1591

namespace DalleLia.Droid {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.99")]
    public partial class Resource {
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

		
		/// <summary>
		///  Style resources
		/// </summary>
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}

		
		public partial class Styleable {
			
			private Styleable() {
			}
		}
		
		public class Xml {
			
			// aapt resource value: 0x7f110000
			public const int image_share_filepaths = 0x7f110000;
			
			// aapt resource value: 0x7f110001
			public const int standalone_badge = 0x7f110001;
			
			// aapt resource value: 0x7f110002
			public const int standalone_badge_gravity_bottom_end = 0x7f110002;
			
			// aapt resource value: 0x7f110003
			public const int standalone_badge_gravity_bottom_start = 0x7f110003;
			
			// aapt resource value: 0x7f110004
			public const int standalone_badge_gravity_top_start = 0x7f110004;
			
			// aapt resource value: 0x7f110005
			public const int standalone_badge_offset = 0x7f110005;
			
			// aapt resource value: 0x7f110006
			public const int xamarin_essentials_fileprovider_file_paths = 0x7f110006;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
    }
}
#pragma warning restore 1591
