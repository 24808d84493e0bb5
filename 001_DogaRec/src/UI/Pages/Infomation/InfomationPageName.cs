/*
 * String keys for the information section's sub-pages: list, how-to and news.
 */
namespace DogaRec.UI.Pages.Infomation
{
	static class InfomationPageName
	{
		public const string List = "list";
		public const string Howto = "howto";
		public const string News = "news";
	}
}
