/*
 * Writes the SQLite user_version of the library database, opening and closing a connection on each
 * call.
 */
using System.Data.SQLite;

namespace DogaRec.DB.Sqlite
{
    /// <summary>
    /// ライブラリDBの版 (SQLite の user_version) を管理する
    /// </summary>
    class UpdateDb
    {
        private string connectionString = string.Empty;

        public UpdateDb()
        {
            // Reads Constants.DbFileLibrary, which also creates the database folder on first use.
            connectionString = "DATA Source=" + Common.Constants.DbFileLibrary + ";Version=3;Compress=True;";
        }

        /// <summary>
        /// DBの版を書き込む (PRAGMA は引数を取れないので int を文字列にする)
        /// </summary>
        public void SetDatabaseVersion(int version)
        {
            using (var conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = "PRAGMA user_version = " + version.ToString();
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
