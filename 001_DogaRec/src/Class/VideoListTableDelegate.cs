/*
 * Builds the cell view for each row of the search result table from the data source's Videos list.
 * The two button columns become download actions that hand one video to the controller and open
 * the download screen.
 */
using AppKit;

namespace DogaRec.Class
{
    /// <summary>
    /// URL検索の結果一覧の各行: タイトルと、動画・音楽のダウンロードボタン
    /// </summary>
    public class VideoListTableDelegate : NSTableViewDelegate
    {
        VideoListTableDataSource dataSource;
        ViewController controller;

        public VideoListTableDelegate(VideoListTableDataSource dataSource, ViewController controller)
        {
            this.dataSource = dataSource;
            this.controller = controller;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // The row index selects the entry. Each lambda below captures that entry, so a click
            // downloads the row the button was built for.
            var info = dataSource.Videos[(int)row];
            switch (tableColumn.Identifier)
            {
                case "ColumnDownloadVideo":
                    return NSButton.CreateButton("動画", () => Download(info, "video"));
                case "ColumnDownloadMusic":
                    return NSButton.CreateButton("音楽", () => Download(info, "music"));
                // Any other column, including the title column, shows the title as a label.
                default:
                    return NSTextField.CreateLabel(info.Title);
            }
        }

        /// <summary>
        /// 動画ブラウザのダウンロードボタンと同じく、ダウンロード画面を開く
        /// </summary>
        void Download(VideoInfos info, string mediaType)
        {
            // A new object replaces the controller's, carrying only the title, URL and media type;
            // the segue runs last, after these are set.
            controller.videoInfos = new VideoInfos();
            controller.videoInfos.Title = info.Title;
            controller.videoInfos.VideoUrl = info.VideoUrl;
            controller.videoInfos.MediaType = mediaType;
            controller.PerformSegue("downloadWindow", controller);
        }
    }
}
