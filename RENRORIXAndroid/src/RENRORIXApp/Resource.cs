#pragma warning disable 1591
namespace RENRORIXApp {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		public static void UpdateIdValues() {
			global::Common.Resource.Integer.VersionCode = global::RENRORIXApp.Resource.Integer.VersionCode;
			global::Common.Resource.String.VersionName = global::RENRORIXApp.Resource.String.VersionName;
			global::AlvoNo.Resource.Attribute.buttonSize = global::RENRORIXApp.Resource.Attribute.buttonSize;
			global::AlvoNo.Resource.Attribute.circleCrop = global::RENRORIXApp.Resource.Attribute.circleCrop;
			global::AlvoNo.Resource.Attribute.colorScheme = global::RENRORIXApp.Resource.Attribute.colorScheme;
			global::AlvoNo.Resource.Attribute.imageAspectRatio = global::RENRORIXApp.Resource.Attribute.imageAspectRatio;
			global::AlvoNo.Resource.Attribute.imageAspectRatioAdjust = global::RENRORIXApp.Resource.Attribute.imageAspectRatioAdjust;
			global::AlvoNo.Resource.Attribute.scopeUris = global::RENRORIXApp.Resource.Attribute.scopeUris;
			global::AlvoNo.Resource.Color.common_google_signin_btn_text_dark = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark;
			global::AlvoNo.Resource.Color.common_google_signin_btn_text_dark_default = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark_default;
			global::AlvoNo.Resource.Color.common_google_signin_btn_text_dark_disabled = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark_disabled;
			global::AlvoNo.Resource.Color.common_google_signin_btn_text_dark_focused = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark_focused;
			global::AlvoNo.Resource.Color.common_google_signin_btn_text_dark_pressed = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark_pressed;
			global::AlvoNo.Resource.Color.common_google_signin_btn_text_light = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light;
			global::AlvoNo.Resource.Color.common_google_signin_btn_text_light_default = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light_default;
			global::AlvoNo.Resource.Color.common_google_signin_btn_text_light_disabled = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light_disabled;
			global::AlvoNo.Resource.Color.common_google_signin_btn_text_light_focused = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light_focused;
			global::AlvoNo.Resource.Color.common_google_signin_btn_text_light_pressed = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light_pressed;
			global::AlvoNo.Resource.Color.common_google_signin_btn_tint = global::RENRORIXApp.Resource.Color.common_google_signin_btn_tint;
			global::AlvoNo.Resource.Drawable.common_full_open_on_phone = global::RENRORIXApp.Resource.Drawable.common_full_open_on_phone;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_icon_dark = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_dark;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_icon_dark_focused = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_dark_focused;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_icon_dark_normal = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_dark_normal;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_icon_dark_normal_background = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_dark_normal_background;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_icon_disabled = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_disabled;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_icon_light = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_light;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_icon_light_focused = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_light_focused;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_icon_light_normal = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_light_normal;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_icon_light_normal_background = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_light_normal_background;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_text_dark = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_dark;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_text_dark_focused = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_dark_focused;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_text_dark_normal = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_dark_normal;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_text_dark_normal_background = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_dark_normal_background;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_text_disabled = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_disabled;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_text_light = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_light;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_text_light_focused = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_light_focused;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_text_light_normal = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_light_normal;
			global::AlvoNo.Resource.Drawable.common_google_signin_btn_text_light_normal_background = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_light_normal_background;
			global::AlvoNo.Resource.Drawable.googleg_disabled_color_18 = global::RENRORIXApp.Resource.Drawable.googleg_disabled_color_18;
			global::AlvoNo.Resource.Drawable.googleg_standard_color_18 = global::RENRORIXApp.Resource.Drawable.googleg_standard_color_18;
			global::AlvoNo.Resource.Id.adjust_height = global::RENRORIXApp.Resource.Id.adjust_height;
			global::AlvoNo.Resource.Id.adjust_width = global::RENRORIXApp.Resource.Id.adjust_width;
			global::AlvoNo.Resource.Id.auto = global::RENRORIXApp.Resource.Id.auto;
			global::AlvoNo.Resource.Id.dark = global::RENRORIXApp.Resource.Id.dark;
			global::AlvoNo.Resource.Id.icon_only = global::RENRORIXApp.Resource.Id.icon_only;
			global::AlvoNo.Resource.Id.light = global::RENRORIXApp.Resource.Id.light;
			global::AlvoNo.Resource.Id.none = global::RENRORIXApp.Resource.Id.none;
			global::AlvoNo.Resource.Id.standard = global::RENRORIXApp.Resource.Id.standard;
			global::AlvoNo.Resource.Id.wide = global::RENRORIXApp.Resource.Id.wide;
			global::AlvoNo.Resource.Integer.VersionCode = global::RENRORIXApp.Resource.Integer.VersionCode;
			global::AlvoNo.Resource.Integer.google_play_services_version = global::RENRORIXApp.Resource.Integer.google_play_services_version;
			global::AlvoNo.Resource.String.VersionName = global::RENRORIXApp.Resource.String.VersionName;
			global::AlvoNo.Resource.String.common_google_play_services_enable_button = global::RENRORIXApp.Resource.String.common_google_play_services_enable_button;
			global::AlvoNo.Resource.String.common_google_play_services_enable_text = global::RENRORIXApp.Resource.String.common_google_play_services_enable_text;
			global::AlvoNo.Resource.String.common_google_play_services_enable_title = global::RENRORIXApp.Resource.String.common_google_play_services_enable_title;
			global::AlvoNo.Resource.String.common_google_play_services_install_button = global::RENRORIXApp.Resource.String.common_google_play_services_install_button;
			global::AlvoNo.Resource.String.common_google_play_services_install_text = global::RENRORIXApp.Resource.String.common_google_play_services_install_text;
			global::AlvoNo.Resource.String.common_google_play_services_install_title = global::RENRORIXApp.Resource.String.common_google_play_services_install_title;
			global::AlvoNo.Resource.String.common_google_play_services_notification_ticker = global::RENRORIXApp.Resource.String.common_google_play_services_notification_ticker;
			global::AlvoNo.Resource.String.common_google_play_services_unknown_issue = global::RENRORIXApp.Resource.String.common_google_play_services_unknown_issue;
			global::AlvoNo.Resource.String.common_google_play_services_unsupported_text = global::RENRORIXApp.Resource.String.common_google_play_services_unsupported_text;
			global::AlvoNo.Resource.String.common_google_play_services_update_button = global::RENRORIXApp.Resource.String.common_google_play_services_update_button;
			global::AlvoNo.Resource.String.common_google_play_services_update_text = global::RENRORIXApp.Resource.String.common_google_play_services_update_text;
			global::AlvoNo.Resource.String.common_google_play_services_update_title = global::RENRORIXApp.Resource.String.common_google_play_services_update_title;
			global::AlvoNo.Resource.String.common_google_play_services_updating_text = global::RENRORIXApp.Resource.String.common_google_play_services_updating_text;
			global::AlvoNo.Resource.String.common_google_play_services_wear_update_text = global::RENRORIXApp.Resource.String.common_google_play_services_wear_update_text;
			global::AlvoNo.Resource.String.common_open_on_phone = global::RENRORIXApp.Resource.String.common_open_on_phone;
			global::AlvoNo.Resource.String.common_signin_button_text = global::RENRORIXApp.Resource.String.common_signin_button_text;
			global::AlvoNo.Resource.String.common_signin_button_text_long = global::RENRORIXApp.Resource.String.common_signin_button_text_long;
			global::AlvoNo.Resource.Styleable.LoadingImageView = global::RENRORIXApp.Resource.Styleable.LoadingImageView;
			global::AlvoNo.Resource.Styleable.LoadingImageView_circleCrop = global::RENRORIXApp.Resource.Styleable.LoadingImageView_circleCrop;
			global::AlvoNo.Resource.Styleable.LoadingImageView_imageAspectRatio = global::RENRORIXApp.Resource.Styleable.LoadingImageView_imageAspectRatio;
			global::AlvoNo.Resource.Styleable.LoadingImageView_imageAspectRatioAdjust = global::RENRORIXApp.Resource.Styleable.LoadingImageView_imageAspectRatioAdjust;
			global::AlvoNo.Resource.Styleable.SignInButton = global::RENRORIXApp.Resource.Styleable.SignInButton;
			global::AlvoNo.Resource.Styleable.SignInButton_buttonSize = global::RENRORIXApp.Resource.Styleable.SignInButton_buttonSize;
			global::AlvoNo.Resource.Styleable.SignInButton_colorScheme = global::RENRORIXApp.Resource.Styleable.SignInButton_colorScheme;
			global::AlvoNo.Resource.Styleable.SignInButton_scopeUris = global::RENRORIXApp.Resource.Styleable.SignInButton_scopeUris;
			global::LocationServices.Resource.Attribute.buttonSize = global::RENRORIXApp.Resource.Attribute.buttonSize;
			global::LocationServices.Resource.Attribute.circleCrop = global::RENRORIXApp.Resource.Attribute.circleCrop;
			global::LocationServices.Resource.Attribute.colorScheme = global::RENRORIXApp.Resource.Attribute.colorScheme;
			global::LocationServices.Resource.Attribute.imageAspectRatio = global::RENRORIXApp.Resource.Attribute.imageAspectRatio;
			global::LocationServices.Resource.Attribute.imageAspectRatioAdjust = global::RENRORIXApp.Resource.Attribute.imageAspectRatioAdjust;
			global::LocationServices.Resource.Attribute.scopeUris = global::RENRORIXApp.Resource.Attribute.scopeUris;
			global::LocationServices.Resource.Color.common_google_signin_btn_text_dark = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark;
			global::LocationServices.Resource.Color.common_google_signin_btn_text_dark_default = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark_default;
			global::LocationServices.Resource.Color.common_google_signin_btn_text_dark_disabled = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark_disabled;
			global::LocationServices.Resource.Color.common_google_signin_btn_text_dark_focused = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark_focused;
			global::LocationServices.Resource.Color.common_google_signin_btn_text_dark_pressed = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark_pressed;
			global::LocationServices.Resource.Color.common_google_signin_btn_text_light = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light;
			global::LocationServices.Resource.Color.common_google_signin_btn_text_light_default = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light_default;
			global::LocationServices.Resource.Color.common_google_signin_btn_text_light_disabled = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light_disabled;
			global::LocationServices.Resource.Color.common_google_signin_btn_text_light_focused = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light_focused;
			global::LocationServices.Resource.Color.common_google_signin_btn_text_light_pressed = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light_pressed;
			global::LocationServices.Resource.Color.common_google_signin_btn_tint = global::RENRORIXApp.Resource.Color.common_google_signin_btn_tint;
			global::LocationServices.Resource.Drawable.common_full_open_on_phone = global::RENRORIXApp.Resource.Drawable.common_full_open_on_phone;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_icon_dark = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_dark;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_icon_dark_focused = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_dark_focused;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_icon_dark_normal = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_dark_normal;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_icon_dark_normal_background = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_dark_normal_background;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_icon_disabled = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_disabled;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_icon_light = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_light;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_icon_light_focused = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_light_focused;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_icon_light_normal = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_light_normal;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_icon_light_normal_background = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_light_normal_background;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_text_dark = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_dark;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_text_dark_focused = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_dark_focused;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_text_dark_normal = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_dark_normal;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_text_dark_normal_background = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_dark_normal_background;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_text_disabled = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_disabled;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_text_light = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_light;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_text_light_focused = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_light_focused;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_text_light_normal = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_light_normal;
			global::LocationServices.Resource.Drawable.common_google_signin_btn_text_light_normal_background = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_light_normal_background;
			global::LocationServices.Resource.Drawable.googleg_disabled_color_18 = global::RENRORIXApp.Resource.Drawable.googleg_disabled_color_18;
			global::LocationServices.Resource.Drawable.googleg_standard_color_18 = global::RENRORIXApp.Resource.Drawable.googleg_standard_color_18;
			global::LocationServices.Resource.Id.adjust_height = global::RENRORIXApp.Resource.Id.adjust_height;
			global::LocationServices.Resource.Id.adjust_width = global::RENRORIXApp.Resource.Id.adjust_width;
			global::LocationServices.Resource.Id.auto = global::RENRORIXApp.Resource.Id.auto;
			global::LocationServices.Resource.Id.dark = global::RENRORIXApp.Resource.Id.dark;
			global::LocationServices.Resource.Id.icon_only = global::RENRORIXApp.Resource.Id.icon_only;
			global::LocationServices.Resource.Id.light = global::RENRORIXApp.Resource.Id.light;
			global::LocationServices.Resource.Id.none = global::RENRORIXApp.Resource.Id.none;
			global::LocationServices.Resource.Id.standard = global::RENRORIXApp.Resource.Id.standard;
			global::LocationServices.Resource.Id.wide = global::RENRORIXApp.Resource.Id.wide;
			global::LocationServices.Resource.Integer.VersionCode = global::RENRORIXApp.Resource.Integer.VersionCode;
			global::LocationServices.Resource.Integer.google_play_services_version = global::RENRORIXApp.Resource.Integer.google_play_services_version;
			global::LocationServices.Resource.String.VersionName = global::RENRORIXApp.Resource.String.VersionName;
			global::LocationServices.Resource.String.common_google_play_services_enable_button = global::RENRORIXApp.Resource.String.common_google_play_services_enable_button;
			global::LocationServices.Resource.String.common_google_play_services_enable_text = global::RENRORIXApp.Resource.String.common_google_play_services_enable_text;
			global::LocationServices.Resource.String.common_google_play_services_enable_title = global::RENRORIXApp.Resource.String.common_google_play_services_enable_title;
			global::LocationServices.Resource.String.common_google_play_services_install_button = global::RENRORIXApp.Resource.String.common_google_play_services_install_button;
			global::LocationServices.Resource.String.common_google_play_services_install_text = global::RENRORIXApp.Resource.String.common_google_play_services_install_text;
			global::LocationServices.Resource.String.common_google_play_services_install_title = global::RENRORIXApp.Resource.String.common_google_play_services_install_title;
			global::LocationServices.Resource.String.common_google_play_services_notification_ticker = global::RENRORIXApp.Resource.String.common_google_play_services_notification_ticker;
			global::LocationServices.Resource.String.common_google_play_services_unknown_issue = global::RENRORIXApp.Resource.String.common_google_play_services_unknown_issue;
			global::LocationServices.Resource.String.common_google_play_services_unsupported_text = global::RENRORIXApp.Resource.String.common_google_play_services_unsupported_text;
			global::LocationServices.Resource.String.common_google_play_services_update_button = global::RENRORIXApp.Resource.String.common_google_play_services_update_button;
			global::LocationServices.Resource.String.common_google_play_services_update_text = global::RENRORIXApp.Resource.String.common_google_play_services_update_text;
			global::LocationServices.Resource.String.common_google_play_services_update_title = global::RENRORIXApp.Resource.String.common_google_play_services_update_title;
			global::LocationServices.Resource.String.common_google_play_services_updating_text = global::RENRORIXApp.Resource.String.common_google_play_services_updating_text;
			global::LocationServices.Resource.String.common_google_play_services_wear_update_text = global::RENRORIXApp.Resource.String.common_google_play_services_wear_update_text;
			global::LocationServices.Resource.String.common_open_on_phone = global::RENRORIXApp.Resource.String.common_open_on_phone;
			global::LocationServices.Resource.String.common_signin_button_text = global::RENRORIXApp.Resource.String.common_signin_button_text;
			global::LocationServices.Resource.String.common_signin_button_text_long = global::RENRORIXApp.Resource.String.common_signin_button_text_long;
			global::LocationServices.Resource.Style.Theme_Splash = global::RENRORIXApp.Resource.Style.Theme_Splash;
			global::LocationServices.Resource.Styleable.LoadingImageView = global::RENRORIXApp.Resource.Styleable.LoadingImageView;
			global::LocationServices.Resource.Styleable.LoadingImageView_circleCrop = global::RENRORIXApp.Resource.Styleable.LoadingImageView_circleCrop;
			global::LocationServices.Resource.Styleable.LoadingImageView_imageAspectRatio = global::RENRORIXApp.Resource.Styleable.LoadingImageView_imageAspectRatio;
			global::LocationServices.Resource.Styleable.LoadingImageView_imageAspectRatioAdjust = global::RENRORIXApp.Resource.Styleable.LoadingImageView_imageAspectRatioAdjust;
			global::LocationServices.Resource.Styleable.SignInButton = global::RENRORIXApp.Resource.Styleable.SignInButton;
			global::LocationServices.Resource.Styleable.SignInButton_buttonSize = global::RENRORIXApp.Resource.Styleable.SignInButton_buttonSize;
			global::LocationServices.Resource.Styleable.SignInButton_colorScheme = global::RENRORIXApp.Resource.Styleable.SignInButton_colorScheme;
			global::LocationServices.Resource.Styleable.SignInButton_scopeUris = global::RENRORIXApp.Resource.Styleable.SignInButton_scopeUris;
			global::RENRORIX.ContentManager.DataModelAndroid.Resource.Integer.VersionCode = global::RENRORIXApp.Resource.Integer.VersionCode;
			global::RENRORIX.ContentManager.DataModelAndroid.Resource.String.VersionName = global::RENRORIXApp.Resource.String.VersionName;
			global::RENRORIX.ContentManager.UtilAndroid.Resource.Integer.VersionCode = global::RENRORIXApp.Resource.Integer.VersionCode;
			global::RENRORIX.ContentManager.UtilAndroid.Resource.String.VersionName = global::RENRORIXApp.Resource.String.VersionName;
			global::RENRORIX.Resource.Attribute.buttonSize = global::RENRORIXApp.Resource.Attribute.buttonSize;
			global::RENRORIX.Resource.Attribute.circleCrop = global::RENRORIXApp.Resource.Attribute.circleCrop;
			global::RENRORIX.Resource.Attribute.colorScheme = global::RENRORIXApp.Resource.Attribute.colorScheme;
			global::RENRORIX.Resource.Attribute.imageAspectRatio = global::RENRORIXApp.Resource.Attribute.imageAspectRatio;
			global::RENRORIX.Resource.Attribute.imageAspectRatioAdjust = global::RENRORIXApp.Resource.Attribute.imageAspectRatioAdjust;
			global::RENRORIX.Resource.Attribute.scopeUris = global::RENRORIXApp.Resource.Attribute.scopeUris;
			global::RENRORIX.Resource.Color.common_google_signin_btn_text_dark = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark;
			global::RENRORIX.Resource.Color.common_google_signin_btn_text_dark_default = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark_default;
			global::RENRORIX.Resource.Color.common_google_signin_btn_text_dark_disabled = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark_disabled;
			global::RENRORIX.Resource.Color.common_google_signin_btn_text_dark_focused = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark_focused;
			global::RENRORIX.Resource.Color.common_google_signin_btn_text_dark_pressed = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark_pressed;
			global::RENRORIX.Resource.Color.common_google_signin_btn_text_light = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light;
			global::RENRORIX.Resource.Color.common_google_signin_btn_text_light_default = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light_default;
			global::RENRORIX.Resource.Color.common_google_signin_btn_text_light_disabled = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light_disabled;
			global::RENRORIX.Resource.Color.common_google_signin_btn_text_light_focused = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light_focused;
			global::RENRORIX.Resource.Color.common_google_signin_btn_text_light_pressed = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light_pressed;
			global::RENRORIX.Resource.Color.common_google_signin_btn_tint = global::RENRORIXApp.Resource.Color.common_google_signin_btn_tint;
			global::RENRORIX.Resource.Drawable.common_full_open_on_phone = global::RENRORIXApp.Resource.Drawable.common_full_open_on_phone;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_icon_dark = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_dark;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_icon_dark_focused = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_dark_focused;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_icon_dark_normal = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_dark_normal;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_icon_dark_normal_background = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_dark_normal_background;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_icon_disabled = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_disabled;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_icon_light = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_light;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_icon_light_focused = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_light_focused;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_icon_light_normal = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_light_normal;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_icon_light_normal_background = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_light_normal_background;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_text_dark = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_dark;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_text_dark_focused = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_dark_focused;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_text_dark_normal = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_dark_normal;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_text_dark_normal_background = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_dark_normal_background;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_text_disabled = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_disabled;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_text_light = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_light;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_text_light_focused = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_light_focused;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_text_light_normal = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_light_normal;
			global::RENRORIX.Resource.Drawable.common_google_signin_btn_text_light_normal_background = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_light_normal_background;
			global::RENRORIX.Resource.Drawable.googleg_disabled_color_18 = global::RENRORIXApp.Resource.Drawable.googleg_disabled_color_18;
			global::RENRORIX.Resource.Drawable.googleg_standard_color_18 = global::RENRORIXApp.Resource.Drawable.googleg_standard_color_18;
			global::RENRORIX.Resource.Id.adjust_height = global::RENRORIXApp.Resource.Id.adjust_height;
			global::RENRORIX.Resource.Id.adjust_width = global::RENRORIXApp.Resource.Id.adjust_width;
			global::RENRORIX.Resource.Id.auto = global::RENRORIXApp.Resource.Id.auto;
			global::RENRORIX.Resource.Id.dark = global::RENRORIXApp.Resource.Id.dark;
			global::RENRORIX.Resource.Id.icon_only = global::RENRORIXApp.Resource.Id.icon_only;
			global::RENRORIX.Resource.Id.light = global::RENRORIXApp.Resource.Id.light;
			global::RENRORIX.Resource.Id.none = global::RENRORIXApp.Resource.Id.none;
			global::RENRORIX.Resource.Id.standard = global::RENRORIXApp.Resource.Id.standard;
			global::RENRORIX.Resource.Id.wide = global::RENRORIXApp.Resource.Id.wide;
			global::RENRORIX.Resource.Integer.VersionCode = global::RENRORIXApp.Resource.Integer.VersionCode;
			global::RENRORIX.Resource.Integer.google_play_services_version = global::RENRORIXApp.Resource.Integer.google_play_services_version;
			global::RENRORIX.Resource.String.ApplicationName = global::RENRORIXApp.Resource.String.ApplicationName;
			global::RENRORIX.Resource.String.VersionName = global::RENRORIXApp.Resource.String.VersionName;
			global::RENRORIX.Resource.String.common_google_play_services_enable_button = global::RENRORIXApp.Resource.String.common_google_play_services_enable_button;
			global::RENRORIX.Resource.String.common_google_play_services_enable_text = global::RENRORIXApp.Resource.String.common_google_play_services_enable_text;
			global::RENRORIX.Resource.String.common_google_play_services_enable_title = global::RENRORIXApp.Resource.String.common_google_play_services_enable_title;
			global::RENRORIX.Resource.String.common_google_play_services_install_button = global::RENRORIXApp.Resource.String.common_google_play_services_install_button;
			global::RENRORIX.Resource.String.common_google_play_services_install_text = global::RENRORIXApp.Resource.String.common_google_play_services_install_text;
			global::RENRORIX.Resource.String.common_google_play_services_install_title = global::RENRORIXApp.Resource.String.common_google_play_services_install_title;
			global::RENRORIX.Resource.String.common_google_play_services_notification_ticker = global::RENRORIXApp.Resource.String.common_google_play_services_notification_ticker;
			global::RENRORIX.Resource.String.common_google_play_services_unknown_issue = global::RENRORIXApp.Resource.String.common_google_play_services_unknown_issue;
			global::RENRORIX.Resource.String.common_google_play_services_unsupported_text = global::RENRORIXApp.Resource.String.common_google_play_services_unsupported_text;
			global::RENRORIX.Resource.String.common_google_play_services_update_button = global::RENRORIXApp.Resource.String.common_google_play_services_update_button;
			global::RENRORIX.Resource.String.common_google_play_services_update_text = global::RENRORIXApp.Resource.String.common_google_play_services_update_text;
			global::RENRORIX.Resource.String.common_google_play_services_update_title = global::RENRORIXApp.Resource.String.common_google_play_services_update_title;
			global::RENRORIX.Resource.String.common_google_play_services_updating_text = global::RENRORIXApp.Resource.String.common_google_play_services_updating_text;
			global::RENRORIX.Resource.String.common_google_play_services_wear_update_text = global::RENRORIXApp.Resource.String.common_google_play_services_wear_update_text;
			global::RENRORIX.Resource.String.common_open_on_phone = global::RENRORIXApp.Resource.String.common_open_on_phone;
			global::RENRORIX.Resource.String.common_signin_button_text = global::RENRORIXApp.Resource.String.common_signin_button_text;
			global::RENRORIX.Resource.String.common_signin_button_text_long = global::RENRORIXApp.Resource.String.common_signin_button_text_long;
			global::RENRORIX.Resource.Styleable.LoadingImageView = global::RENRORIXApp.Resource.Styleable.LoadingImageView;
			global::RENRORIX.Resource.Styleable.LoadingImageView_circleCrop = global::RENRORIXApp.Resource.Styleable.LoadingImageView_circleCrop;
			global::RENRORIX.Resource.Styleable.LoadingImageView_imageAspectRatio = global::RENRORIXApp.Resource.Styleable.LoadingImageView_imageAspectRatio;
			global::RENRORIX.Resource.Styleable.LoadingImageView_imageAspectRatioAdjust = global::RENRORIXApp.Resource.Styleable.LoadingImageView_imageAspectRatioAdjust;
			global::RENRORIX.Resource.Styleable.SignInButton = global::RENRORIXApp.Resource.Styleable.SignInButton;
			global::RENRORIX.Resource.Styleable.SignInButton_buttonSize = global::RENRORIXApp.Resource.Styleable.SignInButton_buttonSize;
			global::RENRORIX.Resource.Styleable.SignInButton_colorScheme = global::RENRORIXApp.Resource.Styleable.SignInButton_colorScheme;
			global::RENRORIX.Resource.Styleable.SignInButton_scopeUris = global::RENRORIXApp.Resource.Styleable.SignInButton_scopeUris;
			global::RENRORIX.RENRORIXDownload.Resource.Integer.VersionCode = global::RENRORIXApp.Resource.Integer.VersionCode;
			global::RENRORIX.RENRORIXDownload.Resource.String.VersionName = global::RENRORIXApp.Resource.String.VersionName;
			global::PushNotificationPluginAndroid.Resource.Attribute.buttonSize = global::RENRORIXApp.Resource.Attribute.buttonSize;
			global::PushNotificationPluginAndroid.Resource.Attribute.circleCrop = global::RENRORIXApp.Resource.Attribute.circleCrop;
			global::PushNotificationPluginAndroid.Resource.Attribute.colorScheme = global::RENRORIXApp.Resource.Attribute.colorScheme;
			global::PushNotificationPluginAndroid.Resource.Attribute.imageAspectRatio = global::RENRORIXApp.Resource.Attribute.imageAspectRatio;
			global::PushNotificationPluginAndroid.Resource.Attribute.imageAspectRatioAdjust = global::RENRORIXApp.Resource.Attribute.imageAspectRatioAdjust;
			global::PushNotificationPluginAndroid.Resource.Attribute.scopeUris = global::RENRORIXApp.Resource.Attribute.scopeUris;
			global::PushNotificationPluginAndroid.Resource.Color.common_google_signin_btn_text_dark = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark;
			global::PushNotificationPluginAndroid.Resource.Color.common_google_signin_btn_text_dark_default = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark_default;
			global::PushNotificationPluginAndroid.Resource.Color.common_google_signin_btn_text_dark_disabled = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark_disabled;
			global::PushNotificationPluginAndroid.Resource.Color.common_google_signin_btn_text_dark_focused = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark_focused;
			global::PushNotificationPluginAndroid.Resource.Color.common_google_signin_btn_text_dark_pressed = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_dark_pressed;
			global::PushNotificationPluginAndroid.Resource.Color.common_google_signin_btn_text_light = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light;
			global::PushNotificationPluginAndroid.Resource.Color.common_google_signin_btn_text_light_default = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light_default;
			global::PushNotificationPluginAndroid.Resource.Color.common_google_signin_btn_text_light_disabled = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light_disabled;
			global::PushNotificationPluginAndroid.Resource.Color.common_google_signin_btn_text_light_focused = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light_focused;
			global::PushNotificationPluginAndroid.Resource.Color.common_google_signin_btn_text_light_pressed = global::RENRORIXApp.Resource.Color.common_google_signin_btn_text_light_pressed;
			global::PushNotificationPluginAndroid.Resource.Color.common_google_signin_btn_tint = global::RENRORIXApp.Resource.Color.common_google_signin_btn_tint;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_full_open_on_phone = global::RENRORIXApp.Resource.Drawable.common_full_open_on_phone;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_icon_dark = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_dark;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_icon_dark_focused = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_dark_focused;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_icon_dark_normal = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_dark_normal;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_icon_dark_normal_background = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_dark_normal_background;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_icon_disabled = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_disabled;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_icon_light = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_light;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_icon_light_focused = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_light_focused;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_icon_light_normal = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_light_normal;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_icon_light_normal_background = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_icon_light_normal_background;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_text_dark = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_dark;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_text_dark_focused = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_dark_focused;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_text_dark_normal = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_dark_normal;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_text_dark_normal_background = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_dark_normal_background;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_text_disabled = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_disabled;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_text_light = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_light;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_text_light_focused = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_light_focused;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_text_light_normal = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_light_normal;
			global::PushNotificationPluginAndroid.Resource.Drawable.common_google_signin_btn_text_light_normal_background = global::RENRORIXApp.Resource.Drawable.common_google_signin_btn_text_light_normal_background;
			global::PushNotificationPluginAndroid.Resource.Drawable.fwisplash = global::RENRORIXApp.Resource.Drawable.fwisplash;
			global::PushNotificationPluginAndroid.Resource.Drawable.googleg_disabled_color_18 = global::RENRORIXApp.Resource.Drawable.googleg_disabled_color_18;
			global::PushNotificationPluginAndroid.Resource.Drawable.googleg_standard_color_18 = global::RENRORIXApp.Resource.Drawable.googleg_standard_color_18;
			global::PushNotificationPluginAndroid.Resource.Drawable.Icon = global::RENRORIXApp.Resource.Drawable.Icon;
			global::PushNotificationPluginAndroid.Resource.Drawable.Icon_Small = global::RENRORIXApp.Resource.Drawable.Icon_Small;
			global::PushNotificationPluginAndroid.Resource.Id.adjust_height = global::RENRORIXApp.Resource.Id.adjust_height;
			global::PushNotificationPluginAndroid.Resource.Id.adjust_width = global::RENRORIXApp.Resource.Id.adjust_width;
			global::PushNotificationPluginAndroid.Resource.Id.auto = global::RENRORIXApp.Resource.Id.auto;
			global::PushNotificationPluginAndroid.Resource.Id.dark = global::RENRORIXApp.Resource.Id.dark;
			global::PushNotificationPluginAndroid.Resource.Id.icon_only = global::RENRORIXApp.Resource.Id.icon_only;
			global::PushNotificationPluginAndroid.Resource.Id.light = global::RENRORIXApp.Resource.Id.light;
			global::PushNotificationPluginAndroid.Resource.Id.none = global::RENRORIXApp.Resource.Id.none;
			global::PushNotificationPluginAndroid.Resource.Id.standard = global::RENRORIXApp.Resource.Id.standard;
			global::PushNotificationPluginAndroid.Resource.Id.wide = global::RENRORIXApp.Resource.Id.wide;
			global::PushNotificationPluginAndroid.Resource.Integer.VersionCode = global::RENRORIXApp.Resource.Integer.VersionCode;
			global::PushNotificationPluginAndroid.Resource.Integer.google_play_services_version = global::RENRORIXApp.Resource.Integer.google_play_services_version;
			global::PushNotificationPluginAndroid.Resource.String.Hello = global::RENRORIXApp.Resource.String.Hello;
			global::PushNotificationPluginAndroid.Resource.String.VersionName = global::RENRORIXApp.Resource.String.VersionName;
			global::PushNotificationPluginAndroid.Resource.String.common_google_play_services_enable_button = global::RENRORIXApp.Resource.String.common_google_play_services_enable_button;
			global::PushNotificationPluginAndroid.Resource.String.common_google_play_services_enable_text = global::RENRORIXApp.Resource.String.common_google_play_services_enable_text;
			global::PushNotificationPluginAndroid.Resource.String.common_google_play_services_enable_title = global::RENRORIXApp.Resource.String.common_google_play_services_enable_title;
			global::PushNotificationPluginAndroid.Resource.String.common_google_play_services_install_button = global::RENRORIXApp.Resource.String.common_google_play_services_install_button;
			global::PushNotificationPluginAndroid.Resource.String.common_google_play_services_install_text = global::RENRORIXApp.Resource.String.common_google_play_services_install_text;
			global::PushNotificationPluginAndroid.Resource.String.common_google_play_services_install_title = global::RENRORIXApp.Resource.String.common_google_play_services_install_title;
			global::PushNotificationPluginAndroid.Resource.String.common_google_play_services_notification_ticker = global::RENRORIXApp.Resource.String.common_google_play_services_notification_ticker;
			global::PushNotificationPluginAndroid.Resource.String.common_google_play_services_unknown_issue = global::RENRORIXApp.Resource.String.common_google_play_services_unknown_issue;
			global::PushNotificationPluginAndroid.Resource.String.common_google_play_services_unsupported_text = global::RENRORIXApp.Resource.String.common_google_play_services_unsupported_text;
			global::PushNotificationPluginAndroid.Resource.String.common_google_play_services_update_button = global::RENRORIXApp.Resource.String.common_google_play_services_update_button;
			global::PushNotificationPluginAndroid.Resource.String.common_google_play_services_update_text = global::RENRORIXApp.Resource.String.common_google_play_services_update_text;
			global::PushNotificationPluginAndroid.Resource.String.common_google_play_services_update_title = global::RENRORIXApp.Resource.String.common_google_play_services_update_title;
			global::PushNotificationPluginAndroid.Resource.String.common_google_play_services_updating_text = global::RENRORIXApp.Resource.String.common_google_play_services_updating_text;
			global::PushNotificationPluginAndroid.Resource.String.common_google_play_services_wear_update_text = global::RENRORIXApp.Resource.String.common_google_play_services_wear_update_text;
			global::PushNotificationPluginAndroid.Resource.String.common_open_on_phone = global::RENRORIXApp.Resource.String.common_open_on_phone;
			global::PushNotificationPluginAndroid.Resource.String.common_signin_button_text = global::RENRORIXApp.Resource.String.common_signin_button_text;
			global::PushNotificationPluginAndroid.Resource.String.common_signin_button_text_long = global::RENRORIXApp.Resource.String.common_signin_button_text_long;
			global::PushNotificationPluginAndroid.Resource.Styleable.LoadingImageView = global::RENRORIXApp.Resource.Styleable.LoadingImageView;
			global::PushNotificationPluginAndroid.Resource.Styleable.LoadingImageView_circleCrop = global::RENRORIXApp.Resource.Styleable.LoadingImageView_circleCrop;
			global::PushNotificationPluginAndroid.Resource.Styleable.LoadingImageView_imageAspectRatio = global::RENRORIXApp.Resource.Styleable.LoadingImageView_imageAspectRatio;
			global::PushNotificationPluginAndroid.Resource.Styleable.LoadingImageView_imageAspectRatioAdjust = global::RENRORIXApp.Resource.Styleable.LoadingImageView_imageAspectRatioAdjust;
			global::PushNotificationPluginAndroid.Resource.Styleable.SignInButton = global::RENRORIXApp.Resource.Styleable.SignInButton;
			global::PushNotificationPluginAndroid.Resource.Styleable.SignInButton_buttonSize = global::RENRORIXApp.Resource.Styleable.SignInButton_buttonSize;
			global::PushNotificationPluginAndroid.Resource.Styleable.SignInButton_colorScheme = global::RENRORIXApp.Resource.Styleable.SignInButton_colorScheme;
			global::PushNotificationPluginAndroid.Resource.Styleable.SignInButton_scopeUris = global::RENRORIXApp.Resource.Styleable.SignInButton_scopeUris;
			global::RENRORIX.ScriptEngineLib.Resource.Integer.VersionCode = global::RENRORIXApp.Resource.Integer.VersionCode;
			global::RENRORIX.ScriptEngineLib.Resource.String.VersionName = global::RENRORIXApp.Resource.String.VersionName;
			global::SystemConfigAndroid.Resource.Integer.VersionCode = global::RENRORIXApp.Resource.Integer.VersionCode;
			global::SystemConfigAndroid.Resource.String.VersionName = global::RENRORIXApp.Resource.String.VersionName;
		}
		
		public partial class Attribute {
			
			// aapt resource value: 2130771971
			public const int buttonSize = 2130771971;
			
			// aapt resource value: 2130771970
			public const int circleCrop = 2130771970;
			
			// aapt resource value: 2130771972
			public const int colorScheme = 2130771972;
			
			// aapt resource value: 2130771969
			public const int imageAspectRatio = 2130771969;
			
			// aapt resource value: 2130771968
			public const int imageAspectRatioAdjust = 2130771968;
			
			// aapt resource value: 2130771973
			public const int scopeUris = 2130771973;
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public partial class Color {
			
			// aapt resource value: 2131099656
			public const int common_google_signin_btn_text_dark = 2131099656;
			
			// aapt resource value: 2131099648
			public const int common_google_signin_btn_text_dark_default = 2131099648;
			
			// aapt resource value: 2131099649
			public const int common_google_signin_btn_text_dark_disabled = 2131099649;
			
			// aapt resource value: 2131099650
			public const int common_google_signin_btn_text_dark_focused = 2131099650;
			
			// aapt resource value: 2131099651
			public const int common_google_signin_btn_text_dark_pressed = 2131099651;
			
			// aapt resource value: 2131099657
			public const int common_google_signin_btn_text_light = 2131099657;
			
			// aapt resource value: 2131099652
			public const int common_google_signin_btn_text_light_default = 2131099652;
			
			// aapt resource value: 2131099653
			public const int common_google_signin_btn_text_light_disabled = 2131099653;
			
			// aapt resource value: 2131099654
			public const int common_google_signin_btn_text_light_focused = 2131099654;
			
			// aapt resource value: 2131099655
			public const int common_google_signin_btn_text_light_pressed = 2131099655;
			
			// aapt resource value: 2131099658
			public const int common_google_signin_btn_tint = 2131099658;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 2130837504
			public const int common_full_open_on_phone = 2130837504;
			
			// aapt resource value: 2130837505
			public const int common_google_signin_btn_icon_dark = 2130837505;
			
			// aapt resource value: 2130837506
			public const int common_google_signin_btn_icon_dark_focused = 2130837506;
			
			// aapt resource value: 2130837507
			public const int common_google_signin_btn_icon_dark_normal = 2130837507;
			
			// aapt resource value: 2130837508
			public const int common_google_signin_btn_icon_dark_normal_background = 2130837508;
			
			// aapt resource value: 2130837509
			public const int common_google_signin_btn_icon_disabled = 2130837509;
			
			// aapt resource value: 2130837510
			public const int common_google_signin_btn_icon_light = 2130837510;
			
			// aapt resource value: 2130837511
			public const int common_google_signin_btn_icon_light_focused = 2130837511;
			
			// aapt resource value: 2130837512
			public const int common_google_signin_btn_icon_light_normal = 2130837512;
			
			// aapt resource value: 2130837513
			public const int common_google_signin_btn_icon_light_normal_background = 2130837513;
			
			// aapt resource value: 2130837514
			public const int common_google_signin_btn_text_dark = 2130837514;
			
			// aapt resource value: 2130837515
			public const int common_google_signin_btn_text_dark_focused = 2130837515;
			
			// aapt resource value: 2130837516
			public const int common_google_signin_btn_text_dark_normal = 2130837516;
			
			// aapt resource value: 2130837517
			public const int common_google_signin_btn_text_dark_normal_background = 2130837517;
			
			// aapt resource value: 2130837518
			public const int common_google_signin_btn_text_disabled = 2130837518;
			
			// aapt resource value: 2130837519
			public const int common_google_signin_btn_text_light = 2130837519;
			
			// aapt resource value: 2130837520
			public const int common_google_signin_btn_text_light_focused = 2130837520;
			
			// aapt resource value: 2130837521
			public const int common_google_signin_btn_text_light_normal = 2130837521;
			
			// aapt resource value: 2130837522
			public const int common_google_signin_btn_text_light_normal_background = 2130837522;
			
			// aapt resource value: 2130837523
			public const int fwisplash = 2130837523;
			
			// aapt resource value: 2130837524
			public const int googleg_disabled_color_18 = 2130837524;
			
			// aapt resource value: 2130837525
			public const int googleg_standard_color_18 = 2130837525;
			
			// aapt resource value: 2130837526
			public const int Icon = 2130837526;
			
			// aapt resource value: 2130837527
			public const int Icon_Small = 2130837527;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 2131230720
			public const int adjust_height = 2131230720;
			
			// aapt resource value: 2131230721
			public const int adjust_width = 2131230721;
			
			// aapt resource value: 2131230726
			public const int auto = 2131230726;
			
			// aapt resource value: 2131230727
			public const int dark = 2131230727;
			
			// aapt resource value: 2131230723
			public const int icon_only = 2131230723;
			
			// aapt resource value: 2131230728
			public const int light = 2131230728;
			
			// aapt resource value: 2131230722
			public const int none = 2131230722;
			
			// aapt resource value: 2131230724
			public const int standard = 2131230724;
			
			// aapt resource value: 2131230725
			public const int wide = 2131230725;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Integer {
			
			// aapt resource value: 2130968577
			public const int VersionCode = 2130968577;
			
			// aapt resource value: 2130968576
			public const int google_play_services_version = 2130968576;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public partial class String {
			
			// aapt resource value: 2131034139
			public const int ApplicationLabel = 2131034139;
			
			// aapt resource value: 2131034131
			public const int ApplicationName = 2131034131;
			
			// aapt resource value: 2131034130
			public const int Hello = 2131034130;
			
			// aapt resource value: 2131034129
			public const int VersionName = 2131034129;
			
			// aapt resource value: 2131034113
			public const int common_google_play_services_enable_button = 2131034113;
			
			// aapt resource value: 2131034114
			public const int common_google_play_services_enable_text = 2131034114;
			
			// aapt resource value: 2131034115
			public const int common_google_play_services_enable_title = 2131034115;
			
			// aapt resource value: 2131034116
			public const int common_google_play_services_install_button = 2131034116;
			
			// aapt resource value: 2131034117
			public const int common_google_play_services_install_text = 2131034117;
			
			// aapt resource value: 2131034118
			public const int common_google_play_services_install_title = 2131034118;
			
			// aapt resource value: 2131034119
			public const int common_google_play_services_notification_ticker = 2131034119;
			
			// aapt resource value: 2131034112
			public const int common_google_play_services_unknown_issue = 2131034112;
			
			// aapt resource value: 2131034120
			public const int common_google_play_services_unsupported_text = 2131034120;
			
			// aapt resource value: 2131034121
			public const int common_google_play_services_update_button = 2131034121;
			
			// aapt resource value: 2131034122
			public const int common_google_play_services_update_text = 2131034122;
			
			// aapt resource value: 2131034123
			public const int common_google_play_services_update_title = 2131034123;
			
			// aapt resource value: 2131034124
			public const int common_google_play_services_updating_text = 2131034124;
			
			// aapt resource value: 2131034125
			public const int common_google_play_services_wear_update_text = 2131034125;
			
			// aapt resource value: 2131034126
			public const int common_open_on_phone = 2131034126;
			
			// aapt resource value: 2131034127
			public const int common_signin_button_text = 2131034127;
			
			// aapt resource value: 2131034128
			public const int common_signin_button_text_long = 2131034128;
			
			// aapt resource value: 2131034134
			public const int default_web_client_id = 2131034134;
			
			// aapt resource value: 2131034135
			public const int firebase_database_url = 2131034135;
			
			// aapt resource value: 2131034132
			public const int gcm_defaultSenderId = 2131034132;
			
			// aapt resource value: 2131034136
			public const int google_api_key = 2131034136;
			
			// aapt resource value: 2131034133
			public const int google_app_id = 2131034133;
			
			// aapt resource value: 2131034137
			public const int google_crash_reporting_api_key = 2131034137;
			
			// aapt resource value: 2131034138
			public const int google_storage_bucket = 2131034138;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public partial class Style {
			
			// aapt resource value: 2131165184
			public const int Theme_Splash = 2131165184;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		public partial class Xml {
			
			// aapt resource value: 2130903040
			public const int admin_rules = 2130903040;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
		
		public partial class Styleable {
			
			public static int[] LoadingImageView = new int[] {
					2130771968,
					2130771969,
					2130771970};
			
			// aapt resource value: 2
			public const int LoadingImageView_circleCrop = 2;
			
			// aapt resource value: 1
			public const int LoadingImageView_imageAspectRatio = 1;
			
			// aapt resource value: 0
			public const int LoadingImageView_imageAspectRatioAdjust = 0;
			
			public static int[] SignInButton = new int[] {
					2130771971,
					2130771972,
					2130771973};
			
			// aapt resource value: 0
			public const int SignInButton_buttonSize = 0;
			
			// aapt resource value: 1
			public const int SignInButton_colorScheme = 1;
			
			// aapt resource value: 2
			public const int SignInButton_scopeUris = 2;
			
			static Styleable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable() {
			}
		}
	}
}
#pragma warning restore 1591
