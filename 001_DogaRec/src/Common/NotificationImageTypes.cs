/*
 * String keys choosing which image a notification shows: one per app area (video, music, radio,
 * library, settings, information) plus update and question.
 */
namespace DogaRec.Common
{
	/// <summary>
	/// 通知メッセージの画像の種類を表すクラスです。
	/// </summary>
	public static class NotificationImageTypes
	{
		public const string Video = "video";
		public const string Music = "music";
		public const string Radio = "radio";
		public const string Library = "library";
		public const string Setting = "setting";
		public const string Infomation = "infomation";
		public const string Update = "update";
		public const string Question = "question";
	}
}
