/*
 * Lists a download's possible states; None is the zero value, so an unset status reads as None.
 */
namespace VideoDownloader
{
    public enum DownloadStatus
    {
        None,
        Downloading,
        Paused,
        Success,
        Failed,
        Canceled
    }
}
