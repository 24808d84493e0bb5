/*
 * Adds a file to the iTunes library through late-bound COM. The ProgID is looked up, an instance
 * is created, and AddFile is called on its library playlist.
 */
using System;

namespace DogaRec.Common
{
    /// <summary>
    /// iTunes (COM: iTunes.Application) のライブラリにファイルを追加する。失敗時は例外を投げる
    /// </summary>
    public static class iTunes
    {
        public static void AddFile(string path)
        {
            // Returns null when the ProgID is not registered, and that null becomes an exception
            // below.
            var type = Type.GetTypeFromProgID("iTunes.Application");
            if (type == null)
            {
                throw new InvalidOperationException("iTunesが見つかりませんでした。");
            }
            dynamic app = Activator.CreateInstance(type);
            app.LibraryPlaylist.AddFile(path);
        }
    }
}
