/*
 * Supplies the rows of the URL search result table. The table asks for the row count, which is the
 * number of entries in Videos at the moment it asks.
 */
using System.Collections.Generic;
using AppKit;

namespace DogaRec.Class
{
    /// <summary>
    /// URL検索の結果一覧: 一行に一つの動画
    /// </summary>
    public class VideoListTableDataSource : NSTableViewDataSource
    {
        public List<VideoInfos> Videos = new List<VideoInfos>();

        public VideoListTableDataSource()
        {
        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return Videos.Count;
        }
    }
}
