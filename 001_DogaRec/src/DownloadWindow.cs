/*
 * A view controller for a window that downloads one video, showing its title, a progress bar, a
 * cancel button and a completion label. The caller sets the public fields before the view loads,
 * because ViewDidLoad starts the download at once with them. YouTubeDL progress events are
 * translated into UI changes, each marshalled through InvokeOnMainThread. CheckVideoUrl offers a
 * path that first asks YouTubeDL whether the URL can be downloaded and calls VideoDownload only on
 * a true result.
 */
using System;
using AppKit;
using Foundation;
using DogaRec.Class;
using System.Net.Http;
using CoreGraphics;

namespace DogaRec
{
    /// <summary>
    /// Exposes the class to Objective-C as "DownloadWindow" so a storyboard or nib can create it
    /// and connect the outlets below.
    /// </summary>
    [Register ("DownloadWindow")]
    public class DownloadWindow : NSViewController
    {
        /// <summary>
        /// Must be non-null before the view loads; VideoDownload reads Title from it, and the
        /// cancel action reaches the downloader through its youtubeDL.
        /// </summary>
        public VideoInfos videoInfos;
        public string videoUri = "";
        public string savePath = "";
        public string metaOption = "";
        public string loginId = "";
        public string loginPwd = "";

        /// <summary>
        /// One downloader per window; both event subscriptions and the cancel path go through this
        /// instance.
        /// </summary>
        YouTubeDL ytd = new YouTubeDL();

        #region Constructors

        // Called when created from unmanaged code
        public DownloadWindow (nint handle) : base (handle)
        {}
        #endregion

        public override void ViewDidLoad()
        {
            // The download begins as soon as the view loads, with no separate start step.
            base.ViewDidLoad();

            // Do video download
            VideoDownload();
        }

        void CheckVideoUrl()
        {
            // These UI changes are not marshalled, so this method must be called on the main
            // thread.
            VideoTitle.StringValue = "動画情報を確認しています";
            DownloadProgress.Hidden = true;
            BtnDownloadCancel.Hidden = true;

            InfoLoading.Hidden = false;
            InfoLoading.StartAnimation(this);

            try
            {
                // The check's result arrives later through Ytd_CanDownloadComplated; an exception
                // thrown synchronously by CanDownload is discarded and the view stays in its
                // checking state.
                ytd.CanDownloadComplated += Ytd_CanDownloadComplated;
                ytd.CanDownload(videoInfos.VideoUrl, loginId, loginPwd);
                
            }
            catch (Exception)
            {
            }

        }

        void VideoDownload()
        {
            InvokeOnMainThread(() =>
            {
                VideoTitle.StringValue = videoInfos.Title;
                InfoLoading.Hidden = true;
                BtnDownloadCancel.Hidden = false;
                DownloadProgress.Hidden = false;
            });

            // Stored on videoInfos so that CancelDownload can reach this downloader.
            videoInfos.youtubeDL = ytd;

            // Subscribed before Download is called so that events raised during the call are
            // received.
            ytd.DownloadprogressChanged += Ytd_DownloadprogressChanged;
            ytd.Download(videoInfos, savePath, metaOption, loginId, loginPwd);
        }

        private void Ytd_CanDownloadComplated(bool result)
        {
            // A false result replaces the title with a message and starts no download.
            if (result)
            {
                InvokeOnMainThread(() => 
                {
                    InfoLoading.Hidden = true;
                    BtnDownloadCancel.Hidden = false;
                    DownloadProgress.Hidden = false;
                });

                VideoDownload();
            }
            else
            {
                InvokeOnMainThread(() =>
                {
                    InfoLoading.Hidden = true;
                    VideoTitle.StringValue = "この動画(Webページ)は録画(録音)できません";
                });
            }
        }

        /// <summary>
        /// Only the "finished", "Canceled" and "download" task names change the UI; any other name
        /// is ignored, and among the values only progress is used.
        /// </summary>
        void Ytd_DownloadprogressChanged(
            VideoInfos videoinfos,
            string allinfo,
            string taskname,
            double progress,
            string maxSize,
            string downloadedSize,
            string eta,
            string saveDirectory)
        {
            if (taskname=="finished")
            {
                InvokeOnMainThread(() =>
                {
                    // The bar is forced to 100 on completion, regardless of the last reported
                    // progress.
                    DownloadProgress.DoubleValue = 100;
                    BtnDownloadCancel.Hidden = true;
                    TextDownloadFinished.Hidden = false;
                });
            }
            else if(taskname == "Canceled")
            {
                InvokeOnMainThread(() =>
                {
                    // Cancellation reuses the completion label, replacing its text.
                    TextDownloadFinished.Hidden = false;
                    TextDownloadFinished.StringValue = "キャンセルされました";
                });

            }else if(taskname == "download"){
                InvokeOnMainThread(() =>
                {
                    // The reported value is passed straight to the indicator, so it must lie
                    // within the indicator's range.
                    DownloadProgress.DoubleValue = progress;

                });

            }
        }

        [Outlet]
        NSTextField BtnCancel { get; set; }

        [Outlet]
        NSButton BtnDownloadCancel { get; set; }

        [Outlet]
        NSProgressIndicator DownloadProgress { get; set; }

        [Outlet]
        NSProgressIndicator InfoLoading { get; set; }

        [Outlet]
        NSTextField TextDownloadFinished { get; set; }

        [Outlet]
        NSTextField VideoTitle { get; set; }


        /*
         * キャンセルボタンを押した
         */
        [Action("CancelDownload:")]
        void CancelDownload(NSObject sender)
        {
            // The button is hidden first so it cannot be pressed again while the stop request
            // runs.
            BtnDownloadCancel.Hidden = true;
            videoInfos.youtubeDL.StopDownload();
        }


        /// <summary>
        /// Each outlet is disposed and nulled behind a null check, so a second call does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (BtnCancel != null)
            {
                BtnCancel.Dispose();
                BtnCancel = null;
            }
            if (BtnDownloadCancel != null)
            {
                BtnDownloadCancel.Dispose();
                BtnDownloadCancel = null;
            }
            if (DownloadProgress != null)
            {
                DownloadProgress.Dispose();
                DownloadProgress = null;
            }
            if (TextDownloadFinished != null)
            {
                TextDownloadFinished.Dispose();
                TextDownloadFinished = null;
            }
            if (VideoTitle != null)
            {
                VideoTitle.Dispose();
                VideoTitle = null;
            }
            if (InfoLoading != null)
            {
                InfoLoading.Dispose();
                InfoLoading = null;
            }
        }
    }
}
