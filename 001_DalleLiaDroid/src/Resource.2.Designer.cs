#pragma warning disable 1591

namespace DalleLia.Droid {
	
	
	public partial class Resource {
		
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
	}
}
