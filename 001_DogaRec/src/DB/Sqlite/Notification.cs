/*
 * Stores app notifications in a NOTIFICATION table of the SQLite database file named by
 * Constants.DbFileLibrary, and reads them back for display. The constructor builds the connection
 * string and makes sure the table exists, so the other methods can assume it does. Each method
 * then opens its own short-lived connection, so no connection is held between calls. Reads return
 * DataViews sorted newest first, and the unread count compares timestamps against a moment the
 * caller supplies. Writes insert a row, mark or delete one row by id, or empty the table.
 */
using DogaRec.Common;
using DogaRec.DB.Sqlite;
using System;

using System.Linq;
using System.Data;

using System.Windows;
using System.Data.SQLite;



namespace DogaRec.DB.Sqlite
{
    class Notification
    {
        private string dbFile;
        private string connectionString = string.Empty;


        public Notification()
        {
            //DB接続
            dbFile = Common.Constants.DbFileLibrary;
            // Every method opens a fresh connection with this same string, and Version=3 selects
            // the SQLite 3 file format.
            connectionString = "DATA Source=" + dbFile + ";Version=3;Compress=True;";

            //DBチェック
            InitializeDb initializeDb = new InitializeDb();
            // If the existence check itself throws, for example when the file cannot be opened,
            // CheckNotificationTable runs instead of ResetNotificationDB, and the first exception
            // is not rethrown from here.
            try
            {
                //NOTIFICATIONテーブルチェック
                if (CheckTableExist() == false)
                {
                    //お知らせテーブルがなければ初期化
                    initializeDb.ResetNotificationDB();
                }
            }
            catch (Exception ex)
            {
                initializeDb.CheckNotificationTable();
            }
        }

        //お知らせデータを取得する
        public DataView GetAll(int limit = 0)
        {

            DataView tdView;
            // Fill copies the rows into a disconnected DataSet while the connection is open, so
            // the returned view stays usable after the using blocks dispose the connection.
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (SQLiteCommand sqc = conn.CreateCommand())
                {
                    string query = "SELECT * FROM NOTIFICATION ORDER BY timestamp DESC";
                    // A limit of 0 adds no LIMIT clause, so every row comes back; a limit of 20
                    // yields "... ORDER BY timestamp DESC Limit 20", the 20 newest rows.
                    if(limit != 0)
                    {
                        query = query + " Limit " + limit.ToString();
                    }
                    sqc.CommandText = query;

                    SQLiteDataAdapter sda = new SQLiteDataAdapter();
                    sda.SelectCommand = sqc;
                    sqc.Connection = conn;
                    DataSet dataSet = new DataSet();
                    sda.Fill(dataSet);
                    // Fill creates one table for the single SELECT, which is Tables[0]; an empty
                    // NOTIFICATION table yields a view with zero rows, not null.
                    tdView = dataSet.Tables[0].DefaultView;
                }
            }
            return tdView;
        }

        //お知らせを取得する
        public DataView GetNotificationItem(DateTime dt, int limit = 100)
        {
            DataView tdView;
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (SQLiteCommand sqc = conn.CreateCommand())
                {
                    // Timestamps are compared as text, and the fixed yyyy-MM-dd HH:mm:ss layout
                    // sorts in time order, so this matches only when the column holds the same
                    // layout; '>' keeps rows strictly newer than dt, capped at limit (default
                    // 100).
                    string query = "SELECT * FROM NOTIFICATION WHERE timestamp > '" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "' ORDER BY timestamp DESC LIMIT " + limit.ToString();
                    sqc.CommandText = query;

                    SQLiteDataAdapter sda = new SQLiteDataAdapter();
                    sda.SelectCommand = sqc;
                    sqc.Connection = conn;
                    DataSet dataSet = new DataSet();
                    sda.Fill(dataSet);
                    tdView = dataSet.Tables[0].DefaultView;
                }
            }
            return tdView;
        }

        //未読お知らせ数を取得する
        public int GetCountNewNotification(DateTime dt)
        {
            int len = 0;
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (SQLiteCommand sqc = conn.CreateCommand())
                {
                    // Uses the same strict text comparison as GetNotificationItem, so the count
                    // equals the rows it would return when there are fewer than its limit.
                    string query = "SELECT COUNT(id) FROM NOTIFICATION WHERE timestamp > '" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                    sqc.CommandText = query;
                    // A failed scalar read yields 0 instead of an exception, but a failure in
                    // conn.Open above is not caught here.
                    try
                    {
                        len = Convert.ToInt32(sqc.ExecuteScalar());
                    }
                    catch
                    {
                        len = 0;
                    }
                }
            }

            return len;
        }

        //DB保存
        public void Add(NotificationItem item)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                // The transaction is committed only after ExecuteNonQuery succeeds; if the insert
                // throws, the transaction is disposed uncommitted and nothing is written.
                using (SQLiteTransaction trans = conn.BeginTransaction())
                {
                    using (SQLiteCommand sqc = conn.CreateCommand())
                    {
                        // id and timestamp are absent from the column list, so their values come
                        // from the table definition, and the read methods sort and filter on that
                        // timestamp.
                        sqc.CommandText =
                        "INSERT INTO NOTIFICATION(title, msg, imgtype, acttype, actvalue, isRead, isImportant) "
                                + "VALUES (@title, @msg, @imgtype, @acttype, @actvalue, @isRead, @isImportant)";

                        sqc.Parameters.AddWithValue("@title", item.title);                   //タイトル
                        sqc.Parameters.AddWithValue("@msg", item.msg);                       //メッセージ                        
                        sqc.Parameters.AddWithValue("@imgtype", item.imgtype);               //表示メディアタイプ
                        sqc.Parameters.AddWithValue("@acttype", item.acttype);               //アクション種別
                        sqc.Parameters.AddWithValue("@actvalue", item.actvalue);             //アクション情報
                        sqc.Parameters.AddWithValue("@isRead", item.isRead);                 //未読既読
                        sqc.Parameters.AddWithValue("@isImportant", item.isImportant);       //重要お知らせフラグ
                        sqc.ExecuteNonQuery();
                    }
                    trans.Commit();
                }
                conn.Close();
            }
        }

        //既読お知らせの更新
        public void UpdateIsRead(string id, long isRead)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (SQLiteCommand sqc = conn.CreateCommand())
                {
                    // isRead is a long formatted straight into the SQL text, while id is bound as
                    // a parameter; an id that matches no row changes nothing and raises no error.
                    sqc.CommandText = "UPDATE NOTIFICATION SET isRead = " + isRead.ToString() + " WHERE id = @id";
                    sqc.Parameters.AddWithValue("@id", id);
                    sqc.ExecuteNonQuery();
                }
            }
        }
        //お知らせのリスト削除
        public void DeleteItem(string id)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (SQLiteCommand sqc = conn.CreateCommand())
                {
                    sqc.CommandText = "DELETE FROM NOTIFICATION WHERE id = @id";
                    sqc.Parameters.AddWithValue("@id", id);
                    sqc.ExecuteNonQuery();
                }
            }
        }

        //お知らせの全削除
        public void ClearAll()
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (SQLiteCommand sqc = conn.CreateCommand())
                {
                    // Removes every row but keeps the table, so the constructor's existence check
                    // still passes afterwards.
                    sqc.CommandText = "DELETE FROM NOTIFICATION";
                    sqc.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// お知らせテーブルのチェック
        ///
        /// NOTIFICATIONテーブル有無チェック
        /// </summary>
        /// <returns></returns>
        private bool CheckTableExist()
        {
            bool existTable = false;
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();
                using (SQLiteCommand sqc = conn.CreateCommand())
                {
                    // sqlite_master lists each table once, so the count is 1 when NOTIFICATION
                    // exists and 0 otherwise; the name is compared exactly, case included.
                    string query = "select count(*) from sqlite_master where type='table' and name='NOTIFICATION'";
                    sqc.CommandText = query;
                    try
                    {
                        if (Convert.ToInt32(sqc.ExecuteScalar()) > 0)
                        {
                            existTable = true;
                        }
                        else
                        {
                            existTable = false;
                        }

                    }
                    catch (Exception ex)
                    {
                        // A query error is printed and treated as a missing table, which leads the
                        // constructor to reset it.
                        Console.WriteLine(ex);
                        existTable = false;
                    }
                }
            }
            return existTable;
        }



    }
}
