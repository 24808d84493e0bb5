/*
 * String keys naming what a notification does when acted on: open a page, a web address or a
 * folder, or report an error.
 */
namespace DogaRec.Common
{
	/// <summary>
	/// 通知メッセージのアクションの種類を表すクラスです。
	/// </summary>
	public static class NotificationActionTypes
	{
		public const string Page = "page";
		public const string Web = "web";
		public const string Folder = "folder";
		public const string Error = "error";
	}
}
