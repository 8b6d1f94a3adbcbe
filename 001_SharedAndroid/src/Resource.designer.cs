#pragma warning disable 1591

namespace SharedAndroid {
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f080000
			public const int notification_icon = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int photo_castle = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int photo_fireworks = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int photo_parade = 2131230723;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f0a0000
			public const int dateLayout = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public const int hoursMinutesLayout = 2131361793;
			
			// aapt resource value: 0x7f0a0002
			public const int lblDays = 2131361794;
			
			// aapt resource value: 0x7f0a0003
			public const int lblHours = 2131361795;
			
			// aapt resource value: 0x7f0a0004
			public const int lblMinutes = 2131361796;
			
			// aapt resource value: 0x7f0a0005
			public const int lblWidgetCountDown = 2131361797;
			
			// aapt resource value: 0x7f0a0006
			public const int lblWidgetCountDownHorizontalBottom = 2131361798;
			
			// aapt resource value: 0x7f0a0007
			public const int lblWidgetCountDownHorizontalMiddle = 2131361799;
			
			// aapt resource value: 0x7f0a0008
			public const int lblWidgetCountDownHorizontalTop = 2131361800;
			
			// aapt resource value: 0x7f0a0009
			public const int toast_text = 2131361801;
			
			// aapt resource value: 0x7f0a000a
			public const int wholeWidget = 2131361802;
			
			// aapt resource value: 0x7f0a000b
			public const int widgetBackgroundColor = 2131361803;
			
			// aapt resource value: 0x7f0a000c
			public const int widgetBackgroundImage = 2131361804;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f0d0000
			public const int NotificationToast = 2131558400;
			
			// aapt resource value: 0x7f0d0001
			public const int WidgetHorizontal = 2131558401;
			
			// aapt resource value: 0x7f0d0002
			public const int WidgetVertical = 2131558402;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
	}
}
#pragma warning restore 1591
