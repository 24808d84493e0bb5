/*
 * String keys for library sub-pages: video, music and radio lists, video category editing, and now
 * playing.
 */
namespace DogaRec.UI.Pages.Library
{
	static class LibraryPageName
	{
		public const string Video = "libraryvideo";
		public const string Music = "librarymusic";
		public const string Radio = "libraryradio";
		public const string CategoryEdit = "categoryeditvideo";
		public const string Playing = "libraryplaying";
	}
}
