/*
 * String keys for the top-level pages: home, radio, video, library, settings and information.
 */
namespace DogaRec.UI
{
	static class PageName
	{
		public const string Home = "home";
		public const string Radio = "radio";
		public const string Video = "video";
		public const string Library = "library";
		public const string Setting = "settings";
		public const string Infomation = "infomation";
	}
}
