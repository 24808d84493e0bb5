/*
 * Opens a URL with the system's default handler via Process.Start, showing an error message if
 * that fails.
 */
using System;
using System.Diagnostics;

namespace DogaRec.Common
{
	class WebBrowser
	{
		public static void Open(string url)
		{
			try
			{
				Process.Start(url);
			}
			catch(Exception ex)
			{
				ErrorMessage.Show("ご利用のパソコンに設定されている標準Webブラウザでホームページを開くことが出来ませんでした。\n" + ex.Message);
			}
		}
	}
}
