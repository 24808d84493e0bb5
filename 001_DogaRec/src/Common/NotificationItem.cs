/*
 * Turns rows of a notification table into items a list can bind to.
 * SetNotificationItemFromDataView walks a DataView and copies each column into a new
 * NotificationItem. On the way it derives two display values: an image pack URI from imgtype
 * through GetImageSource, and a relative time label from timestamp through GetTimeText. Only
 * isRead raises PropertyChanged, so a bound view refreshes when an item is marked read but not
 * when any other field changes after creation.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Collections.ObjectModel;

namespace DogaRec.Common
{
    class NotificationItem : INotifyPropertyChanged
    {
        /// <summary>
        /// ID
        /// </summary>
        public string id { get; set; }


        /// <summary>
        /// タイトル
        /// </summary>
        public string title { get; set; }


        /// <summary>
        /// お知らせ文言
        /// </summary>
        public string msg { get; set; }


        /// <summary>
        /// バルーン用画像リンクタイプ
        /// </summary>
        public string imgtype { get; set; }


        /// <summary>
        /// 画像のリンク
        /// </summary>

        public Uri imageSrc { get; set; }


        /// <summary>
        /// バルーンクリック時の動作タイプ
        /// </summary>
        public string acttype { get; set; }


        /// <summary>
        /// バルーンクリック時の動作の値
        /// </summary>
        public string actvalue { get; set; }


        /// <summary>
        /// タイムスタンプ
        /// </summary>

        public string timestamp { get; set; }


        /// <summary>
        /// タイムTEXT
        /// </summary>
        public string timeText { get; set; }


        /// <summary>
        /// 既読未読
        /// </summary>
        public bool isRead { get{ return _isRead; }
            set
            {
                this._isRead = value;
                OnPropertyChanged("isRead");
            }
         }

        /// <summary>
        /// Backing value for isRead. It starts true, so an item whose row gives no usable isRead
        /// value counts as read. Writing this member directly skips the change notification.
        /// </summary>
        public bool _isRead { get; set; } = true;


        /// <summary>
        /// 大切
        /// </summary>
        public bool isImportant { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string name)
        {
            // With no subscribers the event is null and nothing is raised. That is the case while
            // SetNotificationItemFromDataView is still building items.
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }





        /// <summary>
        /// DataView の内容をModelに変換してオブザーバブルコレクションにして返す
        /// </summary>
        /// <param name="dv"></param>
        /// <returns></returns>
        public static ObservableCollection<NotificationItem> SetNotificationItemFromDataView(DataView dv)
        {
            ObservableCollection<NotificationItem> items = new ObservableCollection<NotificationItem>();

            foreach (DataRowView row in dv)
            {
                NotificationItem item = new NotificationItem();

                // A missing column makes the indexer throw, which aborts the whole conversion. A
                // database NULL arrives as DBNull.Value rather than null, so it passes this check
                // and ToString turns it into an empty string.
                if (row["id"] != null)
                    item.id = row["id"].ToString();

                if (row["title"] != null)
                    item.title = row["title"].ToString();

                if (row["msg"] != null)
                    item.msg = row["msg"].ToString();

                if (row["imgtype"] != null)
                {
                    item.imgtype = row["imgtype"].ToString();
                    // An empty imgtype matches no case in GetImageSource, so imageSrc is left
                    // null.
                    item.imageSrc = GetImageSource(row["imgtype"].ToString());
                }

                if (row["acttype"] != null)
                    item.acttype = row["acttype"].ToString();

                if (row["actvalue"] != null)
                    item.actvalue = row["actvalue"].ToString();

                if (row["timestamp"] != null)
                {
                    item.timestamp = row["timestamp"].ToString();
                    // The label is computed against the clock at conversion time, and nothing in
                    // this class updates it afterwards.
                    item.timeText  =  GetTimeText(row["timestamp"].ToString());
                }

                if (row["isRead"] != null)
                {
                    // Any value containing the character 0 counts as unread: "0" gives false, "1"
                    // gives true, and "10" also gives false because it contains a 0. An empty
                    // string from DBNull gives true.
                    if (row["isRead"].ToString().Contains("0"))
                    {
                        item.isRead = false;
                    }
                    else
                    {
                        item.isRead = true;
                    }
                }

                if (row["isImportant"] != null)
                {
                    // Uses the same test as isRead, so "0" is not important, while anything
                    // without a 0, an empty string included, is important.
                    if (row["isImportant"].ToString().Contains("0"))
                    {
                        item.isImportant = false;
                    }
                    else
                    {
                        item.isImportant = true;
                    }
                }


                items.Add(item);
            }

            return items;
        }



        /// <summary>
        /// 画像リンク
        /// </summary>
        /// <param name="imgtype"></param>
        /// <returns></returns>
        private static Uri GetImageSource(string imgtype)
        {
            Uri uri = null;
            // Pack URI base for resources compiled into the DogaRec assembly; each case appends a
            // relative image path to it.
            String uriStrBase = "pack://application:,,,/DogaRec;component/";

            // A null type shows the loading animation. A non-null type that matches no case
            // returns null and leaves the image empty.
            if(imgtype != null)
            {
                switch (imgtype)
                {
                    // Several types share an image: infomation, question and update use info.png,
                    // and video and music both use movie.png.
                    case "infomation":
                        uri = new Uri(uriStrBase + "Images/notification/info.png", System.UriKind.RelativeOrAbsolute);
                        break;

                    case "library":
                        uri = new Uri(uriStrBase + "Images/notification/library.png", System.UriKind.RelativeOrAbsolute);
                        break;

                    case "video":
                        uri = new Uri(uriStrBase + "Images/notification/movie.png", System.UriKind.RelativeOrAbsolute);
                        break;

                    case "music":
                        uri = new Uri(uriStrBase + "Images/notification/movie.png", System.UriKind.RelativeOrAbsolute);
                        break;

                    case "radio":
                        uri = new Uri(uriStrBase + "Images/notification/radio.png", System.UriKind.RelativeOrAbsolute);
                        break;

                    case "question":
                        uri = new Uri(uriStrBase + "Images/notification/info.png", System.UriKind.RelativeOrAbsolute);
                        break;

                    case "setting":
                        uri = new Uri(uriStrBase + "Images/notification/setting.png", System.UriKind.RelativeOrAbsolute);
                        break;

                    case "update":
                        uri = new Uri(uriStrBase + "Images/notification/info.png", System.UriKind.RelativeOrAbsolute);
                        break;

                    default:
                        break;
                }
            }
            else
            {
                uri = new Uri(uriStrBase + "Images/notification/ajax-loader.gif", System.UriKind.RelativeOrAbsolute);
            }
            return uri;
        }


        /// <summary>
        /// 相対時間変換
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static string GetTimeText(string timestamp)
        {
            string ret = "";

            DateTime result;
            // An unparseable or empty timestamp yields an empty label. Parsing follows the current
            // culture's date formats.
            if (DateTime.TryParse(timestamp, out result))
            {
                TimeSpan ts = DateTime.Now - result;

                // Times less than a minute old, and any time in the future, fall into this branch.
                if(result > DateTime.Now.AddMinutes(-1))
                {
                    ret = "たった今";
                }                
                else if(result > DateTime.Now.AddHours(-1))
                {
                    // The %m custom format gives the minutes component alone without padding, e.g.
                    // 25 min 40 s ago gives 25.
                    ret = ts.ToString(@"%m") + "分前";
                }                              
                else if(result >  DateTime.Now.AddDays(-1))
                {
                    // Here ts is under a day, so %h is its whole hours, e.g. 5 h 30 min ago gives
                    // 5.
                    ret = ts.ToString(@"%h") + "時間前";
                }
                else 
                {
                    // Anything a day or more old shows an absolute month, day, hour and minute
                    // instead of a relative label.
                    ret = result.ToString(@"MM月dd日 HH:mm");
                }
            }

            return ret;
        }
    }
}
