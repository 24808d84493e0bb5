/*
 * Creates, checks and rebuilds the SQLite library database that holds the VIDEO, MUSIC, RADIO,
 * CATEGORY, TAG, TAGMAP and NOTIFICATION tables. Start is the entry point: when the database file
 * is missing it opens a connection, which creates the file, builds every table and records version
 * 0 through UpdateDb. It then reopens and runs CheckTables, which offers to rebuild any missing
 * table through the matching Reset method. All methods share one connection field. The table
 * builders and lookups open that connection only when it is null and close only what they opened,
 * so they also work inside a caller's open connection.
 */
using System;
using System.Windows;
using System.IO;
using System.Data.SQLite;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DogaRec.DB.Sqlite
{
    /// <summary>
    /// ライブラリDBの接続設定を行う
    /// </summary>
    public class InitializeDb
    {
        /// <summary>
        /// Path of the library database file, taken from the shared constants. It is used for the
        /// existence test in Start, in the connection string and for deletion in ResetDB.
        /// </summary>
        private string dbFile;
        private string connectionString = string.Empty;
        /// <summary>
        /// The single connection shared by every method. ConnectionClose sets it back to null, and
        /// the helper methods test for null to decide whether they must open and close it
        /// themselves.
        /// </summary>
        private SQLiteConnection connection;
        /// <summary>
        /// Assigned only on the first-creation path of Start, where it records the schema version
        /// of a new file.
        /// </summary>
        private UpdateDb updateDb;

        /// <summary>
        /// 接続情報の初期化処理
        /// </summary>
        public InitializeDb()
        {
            dbFile = Common.Constants.DbFileLibrary;
            // Built once here, so every connection this object opens points at the same file.
            this.connectionString = "DATA Source=" + dbFile + ";Version=3;Compress=True;";
        }

        /// <summary>
        /// データベース接続をする
        /// </summary>
        /// <returns></returns>
        public SQLiteConnection ConnectionOpen()
        {
            // An already opened connection is handed back as is, so nested calls share one
            // connection instead of opening a second one.
            if (connection != null && connection.State != System.Data.ConnectionState.Closed)
            {
                return connection;
            }

            // System.Data.SQLite creates the file on open when it does not exist, which is what
            // Start and ResetDB rely on to build a new database.
            connection = new SQLiteConnection(this.connectionString);
            connection.Open();

            return this.connection;
        }

        /// <summary>
        /// データベース接続を切断する
        /// </summary>
        public void ConnectionClose()
        {
            // Only a connection that is not already closed is closed. A null or already closed one
            // is left as it is.
            if (connection != null && connection.State != System.Data.ConnectionState.Closed)
            {
                connection.Close();
                // Clearing the field makes the next helper see null and open and close its own
                // connection.
                connection = null;
            }
        }


        /// <summary>
        /// ライブラリDBの初期化
        /// </summary>
        public void Start()
        {
            // Checked before any connection is opened, because opening would create the file and
            // hide that it was missing.
            if (!File.Exists(dbFile))
            {
                //DBファイルが存在しない場合作成する
                try
                {
                    // The connection is opened first so that every create call below reuses it.
                    // The library tables and the notification table are then created in one
                    // session.
                    ConnectionOpen();
                    this.InitializeDbLibrary();
                    this.InitializeDbNotification();

                    // Version 0 is recorded only for a newly created file. An existing file keeps
                    // whatever version it already has.
                    this.updateDb = new UpdateDb();
                    this.updateDb.SetDatabaseVersion(0);
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Closes the connection even when table creation throws. The exception itself
                    // is swallowed, and the check below reports any table that is still missing.
                    this.ConnectionClose();
                }
            }

            //ライブラリがない場合作成
            try
            {
                // Runs for both new and existing files, so a file created just above is checked
                // too. A table whose creation failed is then offered for rebuild.
                ConnectionOpen();
                CheckTables();
            }
            catch (Exception ex)
            {
                // Failures to open or read the database reach the user only here. The connection
                // is still closed in finally.
                System.Windows.MessageBox.Show("ライブラリのデータベースを開けませんでした。\n" + ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.ConnectionClose();
            }


            return;
        }

        /// <summary>
        /// ライブラリ用テーブルを作成する（非同期処理）
        /// </summary>
        private Task InitializeDbLibraryAsync()
        {
            // Runs the synchronous builder on a thread-pool thread. It uses the shared connection
            // field, so it must not overlap other calls on this object.
            return Task.Run(() => {
                this.InitializeDbLibrary();
            });
        }


        /// <summary>
        /// ライブラリ用テーブルを作成する
        /// </summary>
        private void InitializeDbLibrary()
        {
            this.InitializeDbLibraryVideo();
            this.InitializeDbLibraryMusic();
            this.InitializeDbLibraryRadio();
            this.InitializeDbCategory();
            this.InitializeDbTag();
        }

        /// <summary>
        /// お知らせ用テーブルを作成する（非同期処理）
        /// </summary>
        public Task InitializeDbNotificationAsync()
        {
            return Task.Run(() =>
            {
                this.InitializeDbNotification();
            });
        }

        
        /// <summary>
        /// お知らせ用テーブルを作成する
        /// </summary>
        public void InitializeDbNotification()
        {
            // True only when this method opened the connection itself, so that it closes only what
            // it opened. This same pattern is repeated in every helper below.
            bool outflag = false;

            if (this.connection == null)
            {
                this.ConnectionOpen();
                outflag = true;
            }

            using (var subcommand = connection.CreateCommand())
            {
                // There is no "if not exists", so execution throws when NOTIFICATION already
                // exists. ResetNotificationDB therefore drops the table before calling this.
                subcommand.CommandText = "create table NOTIFICATION(";
                subcommand.CommandText += "id INTEGER PRIMARY KEY AUTOINCREMENT, ";
                subcommand.CommandText += "title TEXT, ";
                subcommand.CommandText += "msg TEXT, ";
                subcommand.CommandText += "imgtype TEXT, ";
                subcommand.CommandText += "acttype TEXT, ";
                subcommand.CommandText += "actvalue TEXT, ";
                // New notifications default to read (1) and not important (0). The timestamp
                // defaults to the local time of insertion.
                subcommand.CommandText += "isRead INT DEFAULT 1, ";
                subcommand.CommandText += "isImportant INT DEFAULT 0, ";
                subcommand.CommandText += "timestamp TIMESTAMP DEFAULT (DATETIME('now','localtime'))";
                subcommand.CommandText += ")";
                subcommand.ExecuteNonQuery();
            }

            if (outflag)
            {
                this.ConnectionClose();
            }
        }


        /// <summary>
        /// DB内のすべてのTableをチェックする
        /// </summary>
        public void CheckTables()
        {
            // Each check runs in turn and may show a dialog. A Reset method closes and nulls the
            // shared connection in its finally block, so the checks after a rebuild open and close
            // their own connection through IsExsitTable.
            this.CheckVideoTable();
            this.CheckMusicTable();
            this.CheckRadioTable();
            this.CheckCategoryTable();
            this.CheckTagTable();
            this.CheckTagMapTable();
            this.CheckNotificationTable();
        }

        /// <summary>
        /// 動画情報テーブルのチェック
        /// </summary>
        public void CheckVideoTable()
        {
            // An existing VIDEO table ends the check silently. No column-level validation is done
            // here.
            if (this.IsExsitTable("VIDEO"))
            {
                return;
            }
            // Yes is the default button. Answering No leaves the table missing and the method
            // simply returns. DefaultDesktopOnly shows the box on the default desktop without an
            // owner window.
            if (System.Windows.MessageBox.Show("動画ライブラリのデータベースが見つからない、もしくは損傷しています。\n動画ライブラリのデータベースを初期化しますか？",
                    "確認",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.Yes,
                    MessageBoxOptions.DefaultDesktopOnly)
                == MessageBoxResult.Yes)
            {
                // The Boolean result is ignored, so a failed rebuild is not reported to the user.
                this.ResetVideoDB();
            }
            return;
        }

        /// <summary>
        /// 音楽情報テーブルのチェック
        /// </summary>
        public void CheckMusicTable()
        {
            if (this.IsExsitTable("MUSIC"))
            {
                return;
            }
            if (System.Windows.MessageBox.Show("音楽ライブラリのデータベースが見つからない、もしくは損傷しています。\n音楽ライブラリのデータベースを初期化しますか？",
                    "確認",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.Yes,
                    MessageBoxOptions.DefaultDesktopOnly)
                == MessageBoxResult.Yes)
            {
                // The MUSIC rebuild works the same way as the VIDEO one: drop, recreate, close.
                this.ResetMusicDB();
            }
            return;
        }

        /// <summary>
        /// ラジオ情報テーブルのチェック
        /// </summary>
        public void CheckRadioTable()
        {
            if (this.IsExsitTable("RADIO"))
            {
                return;
            }
            if (System.Windows.MessageBox.Show("ラジオライブラリのデータベースが見つからない、もしくは損傷しています。\nラジオライブラリのデータベースを初期化しますか？",
                    "確認",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.Yes,
                    MessageBoxOptions.DefaultDesktopOnly)
                == MessageBoxResult.Yes)
            {
                // Recreates RADIO with its own column layout; see InitializeDbLibraryRadio.
                this.ResetRadioDB();
            }
            return;
        }

        /// <summary>
        /// カテゴリテーブルのチェック
        /// </summary>
        public void CheckCategoryTable()
        {
            if (this.IsExsitTable("CATEGORY"))
            {
                return;
            }
            if (System.Windows.MessageBox.Show("カテゴリのデータベースが見つからない、もしくは損傷しています。\nカテゴリライブラリのデータベースを初期化しますか？",
                    "確認",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.Yes,
                    MessageBoxOptions.DefaultDesktopOnly)
                == MessageBoxResult.Yes)
            {
                // Rebuilding CATEGORY also re-seeds the default category rows.
                this.ResetCategoryDB();
            }
            return;
        }

        /// <summary>
        /// タグテーブルのチェック
        /// </summary>
        public void CheckTagTable()
        {
            if (this.IsExsitTable("TAG"))
            {
                return;
            }
            if (System.Windows.MessageBox.Show("タグのデータベースが見つからない、もしくは損傷しています。\nタグのデータベースを初期化しますか？",
                    "確認",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.Yes,
                    MessageBoxOptions.DefaultDesktopOnly)
                == MessageBoxResult.Yes)
            {
                // ResetTagDB drops both TAG and TAGMAP, so accepting this prompt also clears every
                // tag mapping.
                this.ResetTagDB();
            }
            return;
        }

        /// <summary>
        /// タグマップテーブルのチェック
        /// </summary>
        public void CheckTagMapTable()
        {
            // TAGMAP is checked on its own, yet both tables are created together by
            // InitializeDbTag.
            if (this.IsExsitTable("TAGMAP"))
            {
                return;
            }
            if (System.Windows.MessageBox.Show("タグのデータベースが見つからない、もしくは損傷しています。\nタグのデータベースを初期化しますか？",
                    "確認",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.Yes,
                    MessageBoxOptions.DefaultDesktopOnly)
                == MessageBoxResult.Yes)
            {
                // A missing TAGMAP alone still goes through ResetTagDB, which also drops and
                // recreates TAG and loses the tags it holds. The prompt text is the same one the
                // TAG check shows.
                this.ResetTagDB();
            }
            return;
        }


        /// <summary>
        /// 通知テーブルのチェック
        /// </summary>
        public void CheckNotificationTable()
        {
            if (this.IsExsitTable("NOTIFICATION"))
            {
                return;
            }
            if (System.Windows.MessageBox.Show("お知らせのデータベースが見つからない、もしくは損傷しています。\nお知らせのデータベースを初期化しますか？",
                    "確認",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.Yes,
                    MessageBoxOptions.DefaultDesktopOnly)
                == MessageBoxResult.Yes)
            {
                // The NOTIFICATION table is dropped first so that its create statement does not
                // fail.
                this.ResetNotificationDB();
            }
            return;
        }

        /// <summary>
        /// 指定したTableがあるかチェックする（重複チェック）
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public bool IsExsitTable(string table)
        {
            // Tracks whether this call opened the connection itself, as in the table builders.
            bool outflag = false;

            if (this.connection == null)
            {
                this.ConnectionOpen();
                outflag = true;
            }

            // Stays 0 if no row matches. ExecuteScalar returns the count as a 64-bit value, which
            // is then converted to int.
            int nRec = 0;
            using (var subcommand = connection.CreateCommand())
            {
                // The name is bound as a parameter rather than concatenated. The match is exact
                // against sqlite_master, and only type 'table' counts, so an index or view of the
                // same name does not match.
                subcommand.CommandText = "select count(*) from sqlite_master where type = 'table' and name = @name";
                subcommand.CommandType = System.Data.CommandType.Text;
                subcommand.Parameters.AddWithValue("@name", table);
                nRec = Convert.ToInt32(subcommand.ExecuteScalar());
            }

            if (outflag)
            {
                this.ConnectionClose();
            }

            // Any count above zero means the table exists. The catalog holds at most one table per
            // name, so the count is 0 or 1.
            if (nRec > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// テーブル内のコラムの存在をチェックする
        /// </summary>
        public void CheckColumn()
        {
        }

        /// <summary>
        /// テーブル内のコラムの存在をチェックする
        /// </summary>
        public void CheckRadioColumn()
        {
        }

        /// <summary>
        /// 指定したテーブルのコラムが存在しているか
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public bool IsExsitColumn(string tableName, string columnName)
        {
            // Opens the connection only if none is held, and closes it afterwards in that case
            // only.
            bool outflag = false;

            if (this.connection == null)
            {
                this.ConnectionOpen();
                outflag = true;
            }

            bool found = false;
            using (var subcommand = connection.CreateCommand())
            {
                subcommand.CommandText = string.Format("PRAGMA table_info(\"{0}\")", (tableName ?? string.Empty).Replace("\"", "\"\""));
                using (var reader = subcommand.ExecuteReader())
                {
                    // table_info returns one row per column, and the column name is read from its
                    // name field.
                    var columnOrdinal = reader.GetOrdinal("Name");
                    while (reader.Read())
                    {
                        // String.Equals is an ordinal, case-sensitive comparison, so "Title" does
                        // not match "title". A null columnName never matches.
                        if (reader.GetString(columnOrdinal).Equals(columnName))
                        {
                            found = true;
                            break;
                        }
                    }
                }
            }

            if (outflag)
            {
                this.ConnectionClose();
            }

            return found;
        }

        /// <summary>
        /// データベースを初期化する
        /// </summary>
        public bool ResetDB()
        {
            //ファイルを削除する
            try
            {
                // The file is deleted twice, and deleting a missing file does not throw. If the
                // file is locked, Delete throws, the catch swallows it and the method returns
                // false.
                FileInfo f = new System.IO.FileInfo(dbFile);
                f.Delete();
                System.IO.File.Delete(dbFile);

                // Opening the connection creates a fresh empty file. All tables, including the
                // default category rows, are then rebuilt in this one session.
                ConnectionOpen();
                this.InitializeDbLibrary();
                this.InitializeDbNotification();

                // finally still runs before this return, so the connection is closed on success as
                // well.
                return true;
            }
            catch (Exception)
            {
            }
            finally
            {
                this.ConnectionClose();
            }

            // Reached only when an exception was swallowed above.
            return false;
        }
        
        /// <summary>
        /// 動画テーブルを初期化する
        /// </summary>
        public bool ResetVideoDB()
        {
            try
            {
                // Reuses the connection if a caller holds one open. The finally block below closes
                // it in either case.
                ConnectionOpen();

                //VIDEOテーブルを削除
                this.DropTable("VIDEO");
                // Recreates the table with its default columns. Rows that were in the dropped
                // table are not restored.
                this.InitializeDbLibraryVideo();

                // True means the drop and the recreate both finished. Any exception makes the
                // method return false instead.
                return true;
            }
            catch
            { }
            finally
            {
                this.ConnectionClose();
            }

            return false;
        }

        /// <summary>
        /// 音楽テーブルを初期化する
        /// </summary>
        public bool ResetMusicDB()
        {
            try
            {
                ConnectionOpen();

                //MUSICテーブルを削除
                this.DropTable("MUSIC");
                // Same sequence for MUSIC: drop, recreate, then return true or swallow the error.
                this.InitializeDbLibraryMusic();

                return true;
            }
            catch
            { }
            finally
            {
                this.ConnectionClose();
            }

            return false;
        }

        /// <summary>
        /// ラジオテーブルを初期化する
        /// </summary>
        public bool ResetRadioDB()
        {
            try
            {
                ConnectionOpen();

                //RADIOテーブルを削除
                this.DropTable("RADIO");
                // The RADIO table is recreated with its own column set.
                this.InitializeDbLibraryRadio();

                return true;
            }
            catch
            { }
            finally
            {
                this.ConnectionClose();
            }

            return false;
        }

        /// <summary>
        /// カテゴリテーブルを初期化する
        /// </summary>
        public bool ResetCategoryDB()
        {
            try
            {
                ConnectionOpen();

                // The drop comes first so that the unguarded create statement succeeds.
                // InitializeDbCategory then inserts the default categories again.
                this.DropTable("CATEGORY");
                this.InitializeDbCategory();

                return true;
            }
            catch
            {
            }
            finally
            {
                this.ConnectionClose();
            }

            return false;
        }

        /// <summary>
        /// タグテーブルを初期化する
        /// </summary>
        public bool ResetTagDB()
        {
            try
            {
                ConnectionOpen();

                // Both tables must be dropped, because InitializeDbTag creates TAG and TAGMAP
                // together and would fail if either remained. Dropping a table also drops its
                // indexes, which frees the index names to be created again.
                this.DropTable("TAG");
                this.DropTable("TAGMAP");
                this.InitializeDbTag();

                return true;
            }
            catch
            {
            }
            finally
            {
                this.ConnectionClose();
            }

            return false;

        }

        /// <summary>
        /// お知らせテーブルを初期化する
        /// </summary>
        public bool ResetNotificationDB()
        {
            try
            {
                ConnectionOpen();

                this.DropTable("NOTIFICATION");
                // The NOTIFICATION table is recreated empty, with its column defaults back in
                // place.
                this.InitializeDbNotification();

                return true;
            }
            catch
            { }
            finally
            {
                this.ConnectionClose();
            }

            return false;
        }

        /// <summary>
        /// 指定したテーブルを削除する
        /// </summary>
        /// <param name="tableName"></param>
        private void DropTable(string tableName)
        {
            // Same open-only-if-null pattern as the table builders.
            bool outflag = false;

            if (this.connection == null)
            {
                this.ConnectionOpen();
                outflag = true;
            }

            using (var subcommand = connection.CreateCommand())
            {
                // The table name is quoted the same way as in IsExsitColumn. With "if exists",
                // dropping a missing table is not an error, so a reset also works when the table
                // was never created.
                subcommand.CommandText = "drop table if exists \"" + (tableName ?? string.Empty).Replace("\"", "\"\"") + "\"";
                subcommand.ExecuteNonQuery();
            }

            if (outflag)
            {
                this.ConnectionClose();
            }
        }

        #region ライブラリのDB関連処理

        /// <summary>
        /// 動画用テーブルを作成する
        /// </summary>
        private void InitializeDbLibraryVideo()
        {
            // Called with the shared connection already open during Start and the Reset methods,
            // so in those cases it neither opens nor closes it.
            bool outflag = false;

            if (this.connection == null)
            {
                this.ConnectionOpen();
                outflag = true;
            }


            using (var subcommand = connection.CreateCommand())
            {
                subcommand.CommandText = "create table VIDEO(";
                subcommand.CommandText += "id INTEGER PRIMARY KEY AUTOINCREMENT, ";
                // filepath has no declared type, so SQLite gives it no type affinity and stores
                // each value as it is passed.
                subcommand.CommandText += "filepath, ";
                subcommand.CommandText += "videoUrl TEXT, ";
                subcommand.CommandText += "extractor TEXT, ";
                subcommand.CommandText += "vid TEXT, ";
                subcommand.CommandText += "title TEXT, ";
                subcommand.CommandText += "description TEXT, ";
                subcommand.CommandText += "categories TEXT,  ";
                subcommand.CommandText += "thumbnail TEXT, ";
                subcommand.CommandText += "duration TEXT, ";
                subcommand.CommandText += "filesize INT, ";
                subcommand.CommandText += "isPlay INT DEFAULT 0, ";
                // timestamp is filled with the local insertion time when an insert leaves it out.
                // isPlay starts at 0.
                subcommand.CommandText += "timestamp TIMESTAMP DEFAULT (DATETIME('now','localtime'))";
                subcommand.CommandText += ")";
                subcommand.ExecuteNonQuery();
            }

            if (outflag)
            {
                this.ConnectionClose();
            }

        }

        /// <summary>
        /// 音楽用テーブルを作成する
        /// </summary>
        private void InitializeDbLibraryMusic()
        {
            bool outflag = false;

            if (this.connection == null)
            {
                this.ConnectionOpen();
                outflag = true;
            }

            using (var subcommand = connection.CreateCommand())
            {
                subcommand.CommandText = "create table MUSIC(";
                subcommand.CommandText += "id INTEGER PRIMARY KEY AUTOINCREMENT, ";
                // MUSIC uses the same column layout as VIDEO, including the untyped filepath
                // column.
                subcommand.CommandText += "filepath, ";
                subcommand.CommandText += "videoUrl TEXT, ";
                subcommand.CommandText += "extractor TEXT, ";
                subcommand.CommandText += "vid TEXT, ";
                subcommand.CommandText += "title TEXT, ";
                subcommand.CommandText += "description TEXT, ";
                subcommand.CommandText += "categories TEXT,  ";
                subcommand.CommandText += "thumbnail TEXT, ";
                subcommand.CommandText += "duration TEXT, ";
                subcommand.CommandText += "filesize INT, ";
                subcommand.CommandText += "isPlay INT DEFAULT 0, ";
                subcommand.CommandText += "timestamp TIMESTAMP DEFAULT (DATETIME('now','localtime'))";
                subcommand.CommandText += ")";
                subcommand.ExecuteNonQuery();
            }

            if (outflag)
            {
                this.ConnectionClose();
            }

        }

        /// <summary>
        /// ラジオ用テーブルを作成する
        /// </summary>
        public void InitializeDbLibraryRadio()
        {
            bool outflag = false;

            if (this.connection == null)
            {
                this.ConnectionOpen();
                outflag = true;
            }

            using (var subcommand = connection.CreateCommand())
            {
                // RADIO has its own layout: station and service fields, a photo instead of a
                // thumbnail, no filesize, plus pfm, extra and onairtime columns.
                subcommand.CommandText = "create table RADIO(";
                subcommand.CommandText += "id INTEGER PRIMARY KEY AUTOINCREMENT, ";
                subcommand.CommandText += "filepath TEXT, ";
                subcommand.CommandText += "radioUrl TEXT, ";
                subcommand.CommandText += "service TEXT, ";
                subcommand.CommandText += "station TEXT, ";
                subcommand.CommandText += "title TEXT, ";
                subcommand.CommandText += "description TEXT, ";
                subcommand.CommandText += "categories TEXT,  ";
                subcommand.CommandText += "photo TEXT, ";
                subcommand.CommandText += "duration TEXT, ";
                subcommand.CommandText += "isPlay INT DEFAULT 0, ";
                subcommand.CommandText += "pfm TEXT, ";
                subcommand.CommandText += "extra TEXT, ";
                subcommand.CommandText += "onairtime TIMESTAMP, ";
                subcommand.CommandText += "timestamp TIMESTAMP DEFAULT (DATETIME('now','localtime'))";
                subcommand.CommandText += ")";
                subcommand.ExecuteNonQuery();
            }

            if (outflag)
            {
                this.ConnectionClose();
            }

        }

        /// <summary>
        /// カテゴリ読み込み用テーブルを作成する
        /// </summary>
        private void InitializeDbCategory()
        {
            bool outflag = false;

            if (this.connection == null)
            {
                this.ConnectionOpen();
                outflag = true;
            }

            using (var subcommand = connection.CreateCommand())
            {
                // The create is unguarded, so CATEGORY must not exist yet. ResetCategoryDB drops
                // it first.
                subcommand.CommandText = "create table CATEGORY(";
                subcommand.CommandText += "id INTEGER PRIMARY KEY AUTOINCREMENT, ";
                subcommand.CommandText += "name TEXT, ";
                subcommand.CommandText += "mediatype INTEGER, ";
                subcommand.CommandText += "ordernum INTEGER";
                subcommand.CommandText += ")";
                // The defaults are inserted only after the create succeeds, because they are
                // written by a separate Library object that needs the table to be there.
                subcommand.ExecuteNonQuery();

                //カテゴリテーブルの初期化処理
                this.InitializeCategoryDb();
            }

            if (outflag)
            {
                this.ConnectionClose();
            }
        }

        /// <summary>
        /// タグ取得用テーブルを作成する
        /// </summary>
        private void InitializeDbTag()
        {
            bool outflag = false;

            if (this.connection == null)
            {
                this.ConnectionOpen();
                outflag = true;
            }

            using (var subcommand = connection.CreateCommand())
            {
                // TAG and TAGMAP are created in one method, so any caller must make sure neither
                // table exists beforehand.
                subcommand.CommandText = "create table TAG(";
                subcommand.CommandText += "id INTEGER PRIMARY KEY AUTOINCREMENT, ";
                subcommand.CommandText += "name TEXT, ";
                subcommand.CommandText += "mediatype INTEGER";
                subcommand.CommandText += ")";
                subcommand.ExecuteNonQuery();

                // Index names share one namespace per database, so "name" cannot be reused for
                // another index in this file.
                subcommand.CommandText = "create index name on TAG(name)";
                subcommand.ExecuteNonQuery();

                // TAGMAP links a media row to a tag. mediatype is kept alongside the id because
                // media rows come from more than one table.
                subcommand.CommandText = "create table TAGMAP(";
                subcommand.CommandText += "id INTEGER PRIMARY KEY AUTOINCREMENT, ";
                subcommand.CommandText += "media_id INTEGER, ";
                subcommand.CommandText += "tag_id INTEGER, ";
                subcommand.CommandText += "mediatype INTEGER";
                subcommand.CommandText += ")";
                subcommand.ExecuteNonQuery();

                // The two indexes support lookups from either side of the mapping: by media_id and
                // by tag_id.
                subcommand.CommandText = "create index media_id on TAGMAP(media_id)";
                subcommand.ExecuteNonQuery();
                subcommand.CommandText = "create index tag_id on TAGMAP(tag_id)";
                subcommand.ExecuteNonQuery();
            }

            if (outflag)
            {
                this.ConnectionClose();
            }

        }

        #endregion


        #region カテゴリリスト作成用処理

        /// <summary>
        /// カテゴリのデフォルト値を取得する
        /// </summary>
        private void InitializeCategoryDb()
        {
            // Default video categories, inserted in list order.
            List<string> videoCategories = new List<string>();
            videoCategories.Add("その他");
            videoCategories.Add("アニメ");
            videoCategories.Add("ニュース");
            videoCategories.Add("テレビ番組");
            videoCategories.Add("映画");
            videoCategories.Add("ゲーム");
            videoCategories.Add("スポーツ");
            videoCategories.Add("音楽");

            // The inserts go through a separate Library object with its own open and close calls,
            // not through this class's connection field.
            Sqlite.Library sq = new Sqlite.Library();
            sq.ConnectionOpen();
            //デフォルトのカテゴリを登録する
            sq.AddNoCategory("未分類", 0);
            // Each video category is added with 1 as the second argument, while the single entry
            // before this loop uses 0.
            foreach (var category in videoCategories)
            {
                sq.AddCategory(category, 1);
            }


            // Default music categories. Some of these names are the same as video ones, and the
            // two sets are told apart by the second argument.
            List<string> musicCategories = new List<string>();
            musicCategories.Add("その他");
            musicCategories.Add("アーティスト");
            musicCategories.Add("BGM");
            musicCategories.Add("アニメ");
            musicCategories.Add("ゲーム");
            musicCategories.Add("ジャズ");
            musicCategories.Add("ロック");
            musicCategories.Add("JPOP");

            // Each music category is added with 2 as the second argument. Altogether there are 17
            // inserts: 1 uncategorised entry, 8 video entries and 8 music entries.
            foreach (var category in musicCategories)
            {
                sq.AddCategory(category, 2);
            }

            // Closes the Library object's connection once every default row has been added.
            sq.ConnectionClose();


        }


        #endregion
    }
}
