/*
 * Shows Windows toast notifications for finished downloads and recordings, and reacts when the
 * user clicks one. Each completion method maps a media type to a page key, stores it with an
 * action name as attributes on the toast's root element, and passes title and message to Send,
 * which builds the toast in _send. When a toast is clicked, ToastActivated reads those attributes
 * back from the toast XML. It then navigates the main window, opens a URL, or selects a file in
 * Explorer.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Windows;
using DogaRec.UI;
using VideoDownloader;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace DogaRec.Common
{
    class Toast
    {
        private const string APP_ID = "VelnoMex.DogaRec";
        private MainWindow mainWindow;

        public Toast(Window window)
        {
            // The cast throws if the window is not a MainWindow; the click handler needs
            // NavigateStartPage on it.
            this.mainWindow = (MainWindow)window;
        }





        /// <summary>
        /// 動画ダウンロード完了通知送信
        /// </summary>
        /// <param name="item"></param>
      public void SendDownloadCompleted(VideoInfos item)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();

            // Unknown media types keep home as the page key. For example, MediaType MUSIC gives
            // action page and actvalue library.librarymusic.
            string actValue = "home";
            switch (item.MediaType)
            {
                case "VIDEO":
                    actValue = "library.libraryvideo";
                    break;
                case "MUSIC":
                    actValue = "library.librarymusic";
                    break;
                case "RADIO":
                    actValue = "library.libraryradio";
                    break;
            }
            dic.Add("action", "page");
            dic.Add("actvalue", actValue );

            // This overload titles the toast with MediaTypeText, while the database overload below
            // puts the raw mediaType code in its title.
            this.Send(item.MediaTypeText + "のダウンロード完了", item.Title, dic );
        } 
        

        /// <summary>
        /// 動画ダウンロード完了通知送信
        /// </summary>
        /// <param name="item"></param>
        public void SendDownloadCompleted(DogaRec.DB.Sqlite.Library.VideoInfos  item, string mediaType="VIDEO")
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();

            string actValue = "home";
            switch (mediaType)
            {
                case "VIDEO":
                    actValue = "library.libraryvideo";
                    break;
                case "MUSIC":
                    actValue = "library.librarymusic";
                    break;
                case "RADIO":
                    actValue = "library.libraryradio";
                    break;
            }
            dic.Add("action", "page");
            dic.Add("actvalue", actValue);

            this.Send(mediaType + "のダウンロード完了", item.title, dic);
        }



        /// <summary>
        /// 録画完了通知送信
        /// </summary>
        /// <param name="item"></param>
        public void SendRecCompleted(DogaRec.DB.Sqlite.Library.VideoInfos item, string mediaType = "VIDEO")
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();

            string actValue = "home";
            switch (mediaType)
            {
                case "VIDEO":
                    actValue = "library.libraryvideo";
                    break;
                case "MUSIC":
                    actValue = "library.librarymusic";
                    break;
                case "RADIO":
                    actValue = "library.libraryradio";
                    break;
            }
            dic.Add("action", "page");
            dic.Add("actvalue", actValue);

            this.Send(item.title + "の録画を終了しました", item.title, dic);
        }





        /* -- 汎用通知送信 --  */
        public void Send(string title, string Msg, Dictionary<string, string> args )
        {
            //Win8以上のみ
            if(System.Environment.OSVersion.Version >= new Version(6, 2))
            {
                // Exceptions from _send are dropped here. PlatformNotSupportedException is already
                // absorbed inside _send, and anything else reaching this point is discarded too,
                // so callers are not interrupted.
                try
                {
                    this._send(title, Msg, args);
                }catch{ }//アクセスがエラーででもおまけだからやり過ごす
            }
        }

        /// <summary>
        /// ToastImageAndText02 has one image and two text elements: the first text gets the title
        /// and the second the message. The image path is resolved against the current working
        /// directory, so Images\DogaRec.png must be reachable from there.
        /// </summary>
        public void _send(string title, string Msg, Dictionary<string, string> args)
        {
            //ToastNotificationの準備
            var doc = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastImageAndText02); // 画像付き（タイトル＋本文）を使用

            //アプリの画像指定
            doc.GetElementsByTagName("image")[0].Attributes.GetNamedItem("src").InnerText = @"file:///" +  Path.GetFullPath( @"Images\DogaRec.png");


            //文字列指定
            var texts = doc.GetElementsByTagName("text");
            texts[0].AppendChild(doc.CreateTextNode(title));
            texts[1].AppendChild(doc.CreateTextNode(Msg));


            //属性付与
            var toastElement = (XmlElement)doc.SelectSingleNode("/toast");
            // Every entry becomes an attribute on the root toast element. ToastActivated later
            // looks for action and actvalue there, so those key names must match on both sides.
            foreach(var keyValue in args)
            {
                toastElement.SetAttribute(keyValue.Key, keyValue.Value);
            }


            //表示準備
            try
            {
                //ToastNotification作成
                ToastNotification toast = new ToastNotification(doc);

                //通知クリック時のイベントハンドラを定義
                toast.Activated += ToastActivated;


                //表示
                ToastNotificationManager.CreateToastNotifier(APP_ID).Show(toast);
            }
            catch (System.PlatformNotSupportedException)//古いバージョン用の対策
            {

            }

        }

        /// <summary>
        /// 通知クリック時イベント
        /// </summary>
        /// <param name="e"></param>
        void ToastActivated(ToastNotification sender, object e)
        {
            // The toast content is reparsed into a fresh document from its XML text so the root
            // attributes can be read.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sender.Content.GetXml());

            var toastElement = (XmlElement)doc.SelectSingleNode("/toast");

            //有効かチェック
            string action = toastElement.GetAttribute("action");
            string actValue = toastElement.GetAttribute("actvalue");


            //バルーンクリック時の動作チェック
            if (!String.IsNullOrEmpty(actValue))
            {
                // An empty or absent actvalue disables the click, and an action other than page,
                // web or folder does nothing.
                try
                {
                    switch (action)
                    {
                        //ページへ
                        case "page":
                            // The window is touched only through its Dispatcher, so navigation and
                            // activation run on the UI thread whichever thread raises Activated.
                            // Invoke waits until they finish.
                            this.mainWindow.Dispatcher.Invoke(new Action(() =>
                            {
                                this.mainWindow.NavigateStartPage(actValue);
                                this.mainWindow.Activate();
                            }));
                            break;

                        case "web":
                            Process.Start(actValue);
                            break;

                        //インストールフォルダ
                        case "folder":
                            // Explorer's /select switch opens the containing folder with the item
                            // at actValue highlighted. The quotes keep paths with spaces intact.
                            Process.Start("EXPLORER.EXE", "/select, \"" + actValue + "\"");
                            break;

                    }
                }
                catch (Exception _ex)
                {
                    ErrorLogs.Write(_ex, "ToastActivated", null);
                }
            }

        }
    }

}
