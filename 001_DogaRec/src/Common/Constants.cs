/*
 * Holds where the library database lives. The path is built once, when Constants is first used,
 * and its folder is created at that time.
 */
using System;
using System.IO;

namespace DogaRec.Common
{
    /// <summary>
    /// 定数: データの保存先
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// ライブラリDB (動画・音楽・ラジオ・カテゴリ・タグ・お知らせ) のファイル。フォルダはここで作る
        /// </summary>
        public static string DbFileLibrary = GetDbFileLibrary();

        private static string GetDbFileLibrary()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DogaRec");
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "library.db");
        }
    }
}
