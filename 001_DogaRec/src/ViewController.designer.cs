using Foundation;

namespace DogaRec
{
    partial class ViewController
    {
        [Outlet]
        AppKit.NSButton BtnVideoBrowserDownloadMusic { get; set; }

        [Outlet]
        AppKit.NSButton BtnVideoBrowserDownloadVideo { get; set; }

        [Outlet]
        AppKit.NSButton BtnVideoUrlSearch { get; set; }

        [Outlet]
        AppKit.NSTableColumn ColumnDownloadMusic { get; set; }

        [Outlet]
        AppKit.NSTableColumn ColumnDownloadVideo { get; set; }

        [Outlet]
        AppKit.NSTableColumn ColumnTitle { get; set; }

        [Outlet]
        AppKit.NSScrollView ListVideoSearch { get; set; }

        [Outlet]
        AppKit.NSTableView ListVideoSearchResult { get; set; }

        [Outlet]
        AppKit.NSPathControl SavePath { get; set; }

        [Outlet]
        AppKit.NSTabView TabController { get; set; }

        [Outlet]
        AppKit.NSTextField TextBoxVideoUrl { get; set; }

        [Outlet]
        AppKit.NSButton UpDateButton { get; set; }

        [Outlet]
        AppKit.NSTextField VersionMessage { get; set; }

        [Outlet]
        AppKit.NSTextField VersionText { get; set; }

        [Outlet]
        WebKit.WKWebView VideoBrowser { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator VideoBrowserCanDownloadMusic { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator VideoBrowserCanDownLoadVideo { get; set; }

        [Outlet]
        AppKit.NSButton VideoBrowserCanForward { get; set; }

        [Outlet]
        AppKit.NSButton VideoBrowserGoBack { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator VideoBrowserProgress { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator VideoUrlSearchLoading { get; set; }

        [Outlet]
        AppKit.NSTextField WebBrowserAddressBar { get; set; }

        [Outlet]
        AppKit.NSButton YouTubeDLUpDateButton { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator YouTubeDLUpdating { get; set; }

        [Outlet]
        AppKit.NSTextField YouTubeDLVersionText { get; set; }

        [Action("BtnVideoBrowserHome:")]
        partial void BtnVideoBrowserHome(NSObject sender);

        [Action("SavePathClicked:")]
        partial void SavePathClicked(NSObject sender);

        [Action("UpdateButtonClicked:")]
        partial void UpdateButtonClicked(NSObject sender);

        [Action("VideoBrowserDownloadMusic:")]
        partial void VideoBrowserDownloadMusic(NSObject sender);

        [Action("VideoBrowserDownloadVideo:")]
        partial void VideoBrowserDownloadVideo(NSObject sender);

        [Action("VideoUrlSearch:")]
        partial void VideoUrlSearch(NSObject sender);

        [Action("YouTubeDLUpDateButtonClicked:")]
        partial void YouTubeDLUpDateButtonClicked(NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (ListVideoSearch != null)
            {
                ListVideoSearch.Dispose();
                ListVideoSearch = null;
            }

            if (VideoUrlSearchLoading != null)
            {
                VideoUrlSearchLoading.Dispose();
                VideoUrlSearchLoading = null;
            }

            if (BtnVideoBrowserDownloadMusic != null)
            {
                BtnVideoBrowserDownloadMusic.Dispose();
                BtnVideoBrowserDownloadMusic = null;
            }

            if (BtnVideoBrowserDownloadVideo != null)
            {
                BtnVideoBrowserDownloadVideo.Dispose();
                BtnVideoBrowserDownloadVideo = null;
            }

            if (BtnVideoUrlSearch != null)
            {
                BtnVideoUrlSearch.Dispose();
                BtnVideoUrlSearch = null;
            }

            if (ColumnDownloadMusic != null)
            {
                ColumnDownloadMusic.Dispose();
                ColumnDownloadMusic = null;
            }

            if (ColumnDownloadVideo != null)
            {
                ColumnDownloadVideo.Dispose();
                ColumnDownloadVideo = null;
            }

            if (ColumnTitle != null)
            {
                ColumnTitle.Dispose();
                ColumnTitle = null;
            }

            if (ListVideoSearchResult != null)
            {
                ListVideoSearchResult.Dispose();
                ListVideoSearchResult = null;
            }

            if (SavePath != null)
            {
                SavePath.Dispose();
                SavePath = null;
            }

            if (TabController != null)
            {
                TabController.Dispose();
                TabController = null;
            }

            if (TextBoxVideoUrl != null)
            {
                TextBoxVideoUrl.Dispose();
                TextBoxVideoUrl = null;
            }

            if (UpDateButton != null)
            {
                UpDateButton.Dispose();
                UpDateButton = null;
            }

            if (VersionMessage != null)
            {
                VersionMessage.Dispose();
                VersionMessage = null;
            }

            if (VersionText != null)
            {
                VersionText.Dispose();
                VersionText = null;
            }

            if (VideoBrowser != null)
            {
                VideoBrowser.Dispose();
                VideoBrowser = null;
            }

            if (VideoBrowserCanDownloadMusic != null)
            {
                VideoBrowserCanDownloadMusic.Dispose();
                VideoBrowserCanDownloadMusic = null;
            }

            if (VideoBrowserCanDownLoadVideo != null)
            {
                VideoBrowserCanDownLoadVideo.Dispose();
                VideoBrowserCanDownLoadVideo = null;
            }

            if (VideoBrowserCanForward != null)
            {
                VideoBrowserCanForward.Dispose();
                VideoBrowserCanForward = null;
            }

            if (VideoBrowserGoBack != null)
            {
                VideoBrowserGoBack.Dispose();
                VideoBrowserGoBack = null;
            }

            if (VideoBrowserProgress != null)
            {
                VideoBrowserProgress.Dispose();
                VideoBrowserProgress = null;
            }

            if (WebBrowserAddressBar != null)
            {
                WebBrowserAddressBar.Dispose();
                WebBrowserAddressBar = null;
            }

            if (YouTubeDLUpDateButton != null)
            {
                YouTubeDLUpDateButton.Dispose();
                YouTubeDLUpDateButton = null;
            }

            if (YouTubeDLUpdating != null)
            {
                YouTubeDLUpdating.Dispose();
                YouTubeDLUpdating = null;
            }

            if (YouTubeDLVersionText != null)
            {
                YouTubeDLVersionText.Dispose();
                YouTubeDLVersionText = null;
            }
        }
    }
}
