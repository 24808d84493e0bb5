/*
 * Enumerates download states: not started, running, paused, succeeded, failed, canceled.
 */
namespace DogaRec.Class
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
