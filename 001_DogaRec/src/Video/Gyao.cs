namespace DogaRec.Video
{
    /// <summary>
    /// GyaO のダウンロード。GyaO のページは YoutubeDL でダウンロードするので、このクラスは停止の受け口だけを持つ
    /// </summary>
    class Gyao
    {
        public void StopDownload()
        {
        }
    }
}
