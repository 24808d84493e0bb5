/*
 * String keys for settings sub-pages: general, video, radio and theme colour settings.
 */
namespace DogaRec.UI.Pages.Settings
{
	static class SettingPageName
	{
		public const string GeneralSettings = "generalsettings";
		public const string VideoSettings = "videosettings";
		public const string RadioSettings = "radiosettings";
		public const string ThemeColorSettings = "themecolorsettings";
	}
}
