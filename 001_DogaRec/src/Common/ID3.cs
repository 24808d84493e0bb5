using System;

namespace DogaRec.Common
{
    /// <summary>
    /// 保存・変換するファイルに書き込むメタデータ (ID3 タグなど) のオプション。
    /// どれも先頭に空白を付けて返し、呼び出し側がオプションの末尾にそのまま足す
    /// </summary>
    public static class ID3
    {
        /// <summary>
        /// 音楽ファイル用 ffmpeg オプション (mp3 には ID3v2.3 で書く)
        /// </summary>
        public static string GetMusicFfmpegOptions(string title, string categories, string extractor, DateTime date)
        {
            return GetVideoFfmpegOptions(title, categories, extractor, date) + " -id3v2_version 3";
        }

        /// <summary>
        /// 動画ファイル用 ffmpeg オプション: タイトル、アルバム (取得元)、ジャンル (カテゴリ)、日付
        /// </summary>
        public static string GetVideoFfmpegOptions(string title, string categories, string extractor, DateTime date)
        {
            return Metadata("title", title) + Metadata("album", extractor) + Metadata("genre", categories)
                + Metadata("date", date.ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// yt-dlp でダウンロードするときのオプション: 取得した情報をメタデータとして書き込む
        /// </summary>
        public static string GetYoutubeDLVideoOptions()
        {
            return " --add-metadata";
        }

        /// <summary>
        /// ダウンロード後のコピー (変換) 用 ffmpeg オプション: 元ファイルのメタデータを引き継ぐ
        /// </summary>
        public static string GetCopyFfmpegOptions(string mediaTypeText)
        {
            var options = " -map_metadata 0";
            if (mediaTypeText == "音楽")
            {
                options += " -id3v2_version 3";
            }
            return options;
        }

        private static string Metadata(string key, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            return " -metadata " + key + "=\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
