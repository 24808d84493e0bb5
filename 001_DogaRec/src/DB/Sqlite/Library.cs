/*
 * Stores and queries a SQLite library of video, music and radio rows, along with the categories
 * and tags attached to them. Every method works through one shared connection field. If the field
 * is null, the method opens a connection and closes it again before returning. If a caller has
 * already opened it with ConnectionOpen, the method reuses it and leaves it open, so several calls
 * can share one connection. Adding media resolves the first category name to an id, upserts the
 * row keyed by file path, and then rewrites the row's tags through AddTags, which finds or creates
 * each TAG row and links it in TAGMAP. The add paths pass media type 1 for video, 2 for music and
 * 3 for radio, which keeps each kind's tags and categories apart.
 */
using DogaRec.Common;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Windows;

namespace DogaRec.DB.Sqlite
{
    class Library
    {

        /// <summary>
        /// Row data for the VIDEO and MUSIC tables, read by AddVideo, AddMusic and UpdateItem. Tags
        /// are written through AddTags rather than stored as a column.
        /// </summary>
        public class VideoInfos
        {
            public string id { get; set; }
            public string videoUrl { get; set; }
            public string extractor { get; set; }
            public string vid { get; set; }
            public string title { get; set; }
            public string description { get; set; }
            /// <summary>
            /// Category names. Only element 0 is looked up, and a name with no CATEGORY row for the
            /// media type gives category id 0.
            /// </summary>
            public string[] categories { get; set; }
            public string[] tags { get; set; }
            public string thumbnail { get; set; }
            public long filesize { get; set; }
            public string duration { get; set; }
            public string filepath { get; set; }
            /// <summary>
            /// UpdateItem writes this value as given; AddVideo and AddMusic ignore it and store 0.
            /// </summary>
            public long isPlay { get; set; }
        }
        //放送データ(radio)用
        public class RadioLibraryDBItem
        {
            public string id { get; set; }
            public string radioUrl { get; set; }
            public string service { get; set; }
            public string station { get; set; }
            public string title { get; set; }
            public string description { get; set; }
            public string categories { get; set; }
            public string[] tags { get; set; }
            public string photo { get; set; }
            public string duration { get; set; }
            public string filepath { get; set; }
            /// <summary>
            /// Stored by AddRadio as the row's timestamp column, which the search methods sort by.
            /// </summary>
            public DateTime startDt { get; set; }
            public string pfm { get; set; }
            public string extra { get; set; }
            public DateTime onairtime { get; set; }
        }

        private string dbFile = null;
        private string connectionString = String.Empty;
        /// <summary>
        /// Shared by every method. Null means no caller holds it open; a method that finds it null
        /// opens its own connection and closes it again, which sets the field back to null.
        /// </summary>
        private SQLiteConnection connection;

        public Library()
        {
            dbFile = Constants.DbFileLibrary;
            // Only builds the connection string; no connection is opened until ConnectionOpen.
            connectionString = "DATA Source=" + dbFile + ";Version=3;" + "Compress=True;";
        }

        /// <summary>
        /// Returns the current connection while it is in any state other than Closed, so repeated
        /// calls hand back the same object. Otherwise it replaces the field with a newly opened
        /// connection.
        /// </summary>
        public SQLiteConnection ConnectionOpen()
        {
            if (connection != null && connection.State != ConnectionState.Closed)
            {
                return connection;
            }

            connection = new SQLiteConnection(connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Closes and clears the field only when it is open, so calling it twice, or before any
        /// open, does nothing. Once the field is null, each later method call opens and closes a
        /// connection of its own.
        /// </summary>
        public void ConnectionClose()
        {
            if (connection != null && connection.State != ConnectionState.Closed)
            {
                connection.Close();
                connection = null;
            }
        }



        /// <summary>
        /// Counts rows in table whose filepath equals the given path exactly and returns true for
        /// one or more. The table name is joined into the SQL text, so it must name a table that
        /// has id and filepath columns.
        /// </summary>
        public bool IsExistsMedia(string table, string filepath)
        {
            int cnt = 0;
            bool isClose = false;
            // isClose records whether this call opened the connection. Only then does the call
            // close it, so a connection the caller opened stays open afterwards.
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT count(id) FROM " + table + " WHERE filepath = @filepath";
                command.Parameters.AddWithValue("@filepath", filepath);
                command.CommandType = CommandType.Text;
                cnt = Convert.ToInt32(command.ExecuteScalar());
            }
            if (isClose)
            {
                this.ConnectionClose();
            }

            if (cnt > 0) { return true; }
            return false;
        }

        /// <summary>
        /// Total row count of table, 0 when it is empty.
        /// </summary>
        public int GetCount(string table)
        {
            int cnt = 0;
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT count(id) FROM " + table;
                command.CommandType = CommandType.Text;
                cnt = Convert.ToInt32(command.ExecuteScalar());
            }

            if (isClose)
            {
                this.ConnectionClose();
            }

            return cnt;
        }


        /// <summary>
        /// Returns every row of table, newest timestamp first. Unlike the other readers, it catches
        /// any exception, logs it and returns the empty DataView created above, so callers get no
        /// rows instead of an error.
        /// </summary>
        public DataView GetAllMedia(string table)
        {
            DataView res = new DataView();
            bool isClose = false;
            try
            {
                if (connection == null)
                {
                    this.ConnectionOpen();
                    isClose = true;
                }

                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM " + table + " ORDER BY timestamp DESC";
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                    adapter.SelectCommand = command;
                    command.Connection = connection;
                    DataSet ds = new DataSet();
                    adapter.Fill(ds);
                    // Tables[0] is the single result set that the adapter filled.
                    res = ds.Tables[0].DefaultView;
                }
            }
            catch (System.Exception ex)
            {
                ErrorLogs.Write(ex, "Library.GetAllMedia");
            }
            finally
            {
                // Runs after success and after failure, so a connection opened by this call is
                // closed either way.
                if (isClose)
                {
                    this.ConnectionClose();
                }
            }

            return res;
        }

        /// <summary>
        /// Lists the categories of one media type with the number of rows in table that reference
        /// each one. It then appends one extra row for id 0, the id that media without a matching
        /// category carry.
        /// </summary>
        public DataView GetAllCategory(string table, int mediaType)
        {
            DataView res;
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }
            using (SQLiteCommand command = connection.CreateCommand())
            {
                // The correlated subquery counts media per category. For example, a CATEGORY row
                // with id 4 and three media rows whose categories value is 4 gets cnt 3.
                command.CommandText = "SELECT id, name, (SELECT COUNT(id) FROM " + table + " as Media WHERE CATEGORY.id = Media.categories) as cnt FROM CATEGORY WHERE mediatype = " + mediaType + " ORDER BY id DESC";
                SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                adapter.SelectCommand = command;
                command.Connection = connection;
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                res = ds.Tables[0].DefaultView;
                res.AllowNew = true;
                // The id 0 row exists only in the returned table; nothing is written to CATEGORY.
                // Its count comes from GetCntCategory, which reuses the connection that is already
                // open.
                var newRow = res.AddNew();
                newRow["id"] = 0;
                newRow["name"] = "未分類";
                newRow["cnt"] = this.GetCntCategory(table, "0");
                newRow.EndEdit();
            }
            if (isClose)
            {
                this.ConnectionClose();
            }

            return res;
        }

        /// <summary>
        /// Counts rows of table whose categories column equals categoryId. GetAllCategory calls it
        /// with "0" to count media that have no category.
        /// </summary>
        public int GetCntCategory(string table, string categoryId)
        {
            int cnt = 0;
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }



            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT COUNT(id) FROM " + table + " WHERE categories = @categoryId";
                command.Parameters.AddWithValue("@categoryId", categoryId);
                command.CommandType = CommandType.Text;
                cnt = Convert.ToInt32(command.ExecuteScalar());
            }

            if (isClose)
            {
                this.ConnectionClose();
            }

            return cnt;
        }

        /// <summary>
        /// Returns the tags used by media in one category, with how many of those media carry each
        /// tag, most used first and at most limit rows. When tagIds is given, the count covers only
        /// media that carry every one of those tags. For example, with tags 5 and 7 picked and only
        /// media 10 and 11 carrying both, the counts come from those two media, so tags 5 and 7
        /// each appear with cnt 2.
        /// </summary>
        public DataView GetTagsByCategoryId(string table, string categoryId, int mediaType, string limit = "10", string[] tagIds = null)
        {
            string[] mediaIds = null;
            if (tagIds != null && tagIds.Length > 0)
            {
                // Runs before the connection check, so when no connection is open,
                // GetMediaIdByTagId opens and closes one of its own.
                mediaIds = this.GetMediaIdByTagId(table, tagIds, categoryId);
            }

            DataView res;
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                string sql = "";
                sql += "SELECT TAG.id, TAG.name";
                sql += " , COUNT(TAG.id) as cnt";
                sql += " FROM TAG INNER JOIN TAGMAP ON TAG.id = TAGMAP.tag_id INNER JOIN " + table + " as MEDIA ON TAGMAP.media_id = MEDIA.id";
                sql += " WHERE";
                sql += " MEDIA.categories = @categoryId";
                command.Parameters.AddWithValue("@categoryId", categoryId);
                sql += " AND";
                // mediaType is an int and is written into the SQL text directly. It must equal the
                // number the tags were mapped with: 1, 2 or 3 in the add paths.
                sql += " TAGMAP.mediatype = " + mediaType;

                // If no media carries all the selected tags, mediaIds is empty and this filter is
                // dropped, so the count then covers every tag in the category.
                if (mediaIds != null && mediaIds.Length > 0)
                {
                    sql += " AND";
                    sql += " TAGMAP.media_id IN (";

                    // Adds one numbered parameter per media id, for example @media0 and @media1
                    // for two ids, and lists them inside the IN clause.
                    for (int i = 0; i < mediaIds.Length; i++)
                    {
                        if (i != 0)
                        {
                            sql += ", ";
                        }
                        sql += "@media" + i;
                        command.Parameters.AddWithValue("@media" + i, mediaIds[i]);
                    }
                    sql += ")";
                }

                sql += " GROUP BY TAG.id";
                sql += " ORDER BY cnt DESC";
                // limit defaults to "10". Passing null drops the LIMIT clause and returns every
                // tag.
                if (limit != null)
                {
                    sql += " LIMIT @limit";
                    command.Parameters.AddWithValue("@limit", limit);
                }

                command.CommandText = sql;

                SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                adapter.SelectCommand = command;
                command.Connection = connection;
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                res = ds.Tables[0].DefaultView;
            }
            if (isClose)
            {
                this.ConnectionClose();
            }

            return res;
        }

        /// <summary>
        /// Returns the tags of one media row for one media type. Because rows are grouped by tag,
        /// cnt counts TAGMAP rows per tag for that media, so it is 1 unless the same media and tag
        /// are mapped more than once.
        /// </summary>
        public DataView GetTagsByMediaId(int mediaType, string media_id)
        {
            DataView res;
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                string sql = "";
                sql += "SELECT TAG.id, TAG.name";
                sql += " , COUNT(TAG.id) as cnt";
                sql += " FROM TAG INNER JOIN TAGMAP ON TAG.id = TAGMAP.tag_id";
                sql += " WHERE";
                sql += " TAGMAP.media_id = @media_id";
                command.Parameters.AddWithValue("@media_id", media_id);
                sql += " AND";
                sql += " TAGMAP.mediatype = " + mediaType;
                sql += " GROUP BY TAG.id";
                sql += " ORDER BY cnt DESC";

                command.CommandText = sql;

                SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                adapter.SelectCommand = command;
                command.Connection = connection;
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                res = ds.Tables[0].DefaultView;
            }
            if (isClose)
            {
                this.ConnectionClose();
            }

            return res;
        }

        /// <summary>
        /// Counts rows in table whose id appears in TAGMAP with this tagId. The IN subquery counts
        /// each media once, however many mappings it has.
        /// </summary>
        public int GetCntTag(string table, string tagId)
        {
            int cnt = 0;
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }



            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT COUNT(id) FROM " + table + " WHERE id IN (SELECT media_id FROM TAGMAP WHERE tag_id = @tagId)";
                command.Parameters.AddWithValue("@tagId", tagId);
                command.CommandType = CommandType.Text;
                cnt = Convert.ToInt32(command.ExecuteScalar());
            }

            if (isClose)
            {
                this.ConnectionClose();
            }

            return cnt;
        }

        /// <summary>
        /// Returns the ids of media in table that carry every tag in tagId, newest first.
        /// </summary>
        public string[] GetMediaIdByTagId(string table, string[] tagId, string categoryId = null)
        {
            List<string> mediaIds = new List<string>();

            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                string sql = "";

                sql += "SELECT MEDIA.id";
                sql += " FROM " + table + " as MEDIA, TAGMAP, TAG";
                sql += " WHERE";
                sql += " TAGMAP.tag_id = TAG.id";
                sql += " AND";
                sql += " MEDIA.id = TAGMAP.media_id";
                sql += " AND";
                sql += " TAGMAP.tag_id IN (";

                // Builds @tag0, @tag1, and so on, one parameter per requested tag id, inside the
                // IN list.
                for (int i = 0; i < tagId.Length; i++)
                {
                    if (i != 0)
                    {
                        sql += ", ";
                    }
                    sql += "@tag" + i;
                    command.Parameters.AddWithValue("@tag" + i, tagId[i]);
                }
                sql += ")";


                sql += " GROUP BY MEDIA.id";
                // HAVING turns the IN match into an all-tags match. With tagId {4, 9}, media 12
                // mapped to both tags has two joined rows and is kept, while media 13 mapped only
                // to 4 has one row and is dropped. A tag id listed twice raises the required count
                // without adding a matching row, so then no media passes.
                sql += " HAVING COUNT(MEDIA.id) = " + tagId.Length;
                sql += " ORDER BY timestamp DESC";

                command.CommandText = sql;

                SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                adapter.SelectCommand = command;
                command.Connection = connection;
                DataSet ds = new DataSet();
                adapter.Fill(ds);

                foreach (DataRowView row in ds.Tables[0].DefaultView)
                {
                    // Ids are returned as strings so they can be passed straight back as SQL
                    // parameters, as GetTagsByCategoryId does.
                    mediaIds.Add(row["id"].ToString());
                }
            }

            if (isClose)
            {
                this.ConnectionClose();
            }

            return mediaIds.ToArray();
        }

        /// <summary>
        /// Finds media whose title and description together contain every keyword, or that have a
        /// tag name containing every keyword. Returns one row per media, newest first.
        /// </summary>
        public DataView SearchMediaByKeyword(string table, string words, int mediaType)
        {
            DataView res;
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                // Full-width spaces become ASCII spaces, so either kind separates keywords.
                // Consecutive spaces leave empty keywords: "cat  dog" splits into "cat", "" and
                // "dog". An empty keyword becomes LIKE '%%' and matches any non-null text.
                words = words.Replace('　', ' ');
                string[] keywords = words.Split(' ');

                string sql = "";
                sql += "SELECT *";
                sql += " FROM (" + table + " as MEDIA LEFT JOIN TAGMAP ON MEDIA.id = TAGMAP.media_id) LEFT JOIN TAG ON TAG.id = TAGMAP.tag_id";
                sql += " WHERE";
                sql += " (";
                for (int i = 0; i < keywords.Length; i++)
                {
                    if (i != 0)
                    {
                        sql += " AND ";
                    }
                    // Title and description are joined with a space so that each keyword is
                    // searched in both at once. If either column is NULL, the joined text is NULL
                    // and this branch matches nothing for that row.
                    sql += " MEDIA.title || ' ' || MEDIA.description LIKE '%' || @word" + i + " || '%'";
                    command.Parameters.AddWithValue("@word" + i, keywords[i]);
                }
                sql += ")";
                sql += " OR";
                sql += " (";
                for (int i = 0; i < keywords.Length; i++)
                {
                    if (i != 0)
                    {
                        sql += " AND ";
                    }
                    // Reuses the @word parameters added in the first loop. Each keyword must match
                    // the tag name of the same joined row, so with two keywords a single tag name
                    // has to contain both.
                    sql += " Tag.name LIKE '%' || @word" + i + " || '%'";
                }
                sql += ")";

                // SQL AND binds tighter than OR, so this media type test groups with the tag
                // branch only. A row matched through its title and description is not tested
                // against it.
                sql += " AND";
                sql += " TAGMAP.mediatype = " + mediaType;

                // The joins produce one row per tag; GROUP BY collapses them to one row per media.
                // The tag columns in the result then come from one of the grouped rows.
                sql += " GROUP BY MEDIA.id";
                sql += " ORDER BY timestamp DESC";

                command.CommandText = sql;

                SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                adapter.SelectCommand = command;
                command.Connection = connection;
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                res = ds.Tables[0].DefaultView;
            }

            if (isClose)
            {
                this.ConnectionClose();
            }

            return res;
        }


        /// <summary>
        /// Returns all media in one category, one row per media, newest first, with tag columns
        /// joined in. The joins are LEFT joins, so media without tags still appear.
        /// </summary>
        public DataView SearchMediaByCategoryId(string table, string categoryId)
        {
            DataView res;
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                string sql = "";
                sql += "SELECT *";
                sql += " FROM (" + table + " as MEDIA LEFT JOIN TAGMAP ON MEDIA.id = TAGMAP.media_id) LEFT JOIN TAG ON TAG.id = TAGMAP.tag_id";
                sql += " WHERE";
                sql += " categories = @categoryId";
                command.Parameters.AddWithValue("@categoryId", categoryId);

                sql += " GROUP BY MEDIA.id";
                sql += " ORDER BY timestamp DESC";

                command.CommandText = sql;

                SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                adapter.SelectCommand = command;
                command.Connection = connection;
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                res = ds.Tables[0].DefaultView;
            }
            if (isClose)
            {
                this.ConnectionClose();
            }

            return res;
        }

        /// <summary>
        /// Same all-tags match as GetMediaIdByTagId, but it returns the full joined rows instead of
        /// only ids, and only media in categoryId when one is given.
        /// </summary>
        public DataView SearchMediaByTagId(string table, string[] tagId, string categoryId = null)
        {
            DataView res;
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                string sql = "";

                sql += "SELECT *";
                sql += " FROM " + table + " as MEDIA, TAGMAP, TAG";
                sql += " WHERE";
                sql += " TAGMAP.tag_id = TAG.id";
                sql += " AND";
                sql += " MEDIA.id = TAGMAP.media_id";
                sql += " AND";
                sql += " TAGMAP.tag_id IN (";

                for (int i = 0; i < tagId.Length; i++)
                {
                    if (i != 0)
                    {
                        sql += ", ";
                    }
                    sql += "@tag" + i;
                    command.Parameters.AddWithValue("@tag" + i, tagId[i]);
                }
                sql += ")";
                // The category filter applies before grouping, so media outside the category never
                // count toward the HAVING total.
                if (categoryId != null)
                {
                    sql += " AND MEDIA.categories = @categoryId";
                    command.Parameters.AddWithValue("@categoryId", categoryId);
                }


                sql += " GROUP BY MEDIA.id";
                sql += " HAVING COUNT(MEDIA.id) = " + tagId.Length;
                sql += " ORDER BY timestamp DESC";

                command.CommandText = sql;

                SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                adapter.SelectCommand = command;
                command.Connection = connection;
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                res = ds.Tables[0].DefaultView;
            }
            if (isClose)
            {
                this.ConnectionClose();
            }

            return res;
        }


        /// <summary>
        /// Deletes one row of table by id. Its TAGMAP links are not touched by this method.
        /// </summary>
        public void DelItem(string id, string table)
        {
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "DELETE FROM " + table + " WHERE id = @id";
                command.Parameters.AddWithValue("@id", id);
                command.ExecuteNonQuery();
            }

            if (isClose)
            {
                this.ConnectionClose();
            }
        }

        /// <summary>
        /// Removes only the CATEGORY row. Media rows keep the old id in their categories column.
        /// </summary>
        public void DelCategory(string id)
        {
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "DELETE FROM CATEGORY WHERE id = @id";
                command.Parameters.AddWithValue("@id", id);
                command.ExecuteNonQuery();
            }

            if (isClose)
            {
                this.ConnectionClose();
            }
        }

        /// <summary>
        /// Overwrites every stored column of the row, including isPlay, from videoInfos. Fields
        /// left null in videoInfos are written as null. The first category name is stored as its
        /// id, as AddVideo and AddMusic do.
        /// </summary>
        public void UpdateItem(string id, VideoInfos videoInfos, string table)
        {
            // The MUSIC table uses category media type 2 and any other table uses 1, matching
            // AddMusic and AddVideo. Tags are not changed here; only the row itself is updated.
            long category_id = this.SetCategoryId(videoInfos.categories, table == "MUSIC" ? 2 : 1);

            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "UPDATE " + table + " SET filepath = @filepath, videoUrl = @videoUrl, extractor = @extractor, vid = @vid, title = @title, description = @description, categories = @categories, thumbnail = @thumbnail, filesize = @filesize, duration = @duration, isPlay = @isPlay WHERE id = @id";
                command.Parameters.AddWithValue("@id", id);
                command.Parameters.AddWithValue("@filepath", videoInfos.filepath);
                command.Parameters.AddWithValue("@videoUrl", videoInfos.videoUrl);
                command.Parameters.AddWithValue("@extractor", videoInfos.extractor);
                command.Parameters.AddWithValue("@vid", videoInfos.vid);
                command.Parameters.AddWithValue("@title", videoInfos.title);
                command.Parameters.AddWithValue("@description", videoInfos.description);
                command.Parameters.AddWithValue("@categories", category_id);
                command.Parameters.AddWithValue("@thumbnail", videoInfos.thumbnail);
                command.Parameters.AddWithValue("@filesize", videoInfos.filesize);
                command.Parameters.AddWithValue("@duration", videoInfos.duration);
                command.Parameters.AddWithValue("@isPlay", videoInfos.isPlay);
                command.ExecuteNonQuery();
            }

            if (isClose)
            {
                this.ConnectionClose();
            }
        }

        /// <summary>
        /// Writes the given id string into categories without checking that a CATEGORY row with
        /// that id exists.
        /// </summary>
        public void UpdateMediaCategory(string id, string categories, string table)
        {
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "UPDATE " + table + " SET categories = @categories WHERE id = @id";
                command.Parameters.AddWithValue("@id", id);
                command.Parameters.AddWithValue("@categories", categories);
                command.ExecuteNonQuery();
            }

            if (isClose)
            {
                this.ConnectionClose();
            }
        }

        /// <summary>
        /// Renames a category. Media refer to categories by id, so they show the new name without
        /// being updated.
        /// </summary>
        public void UpdateCategory(string id, string name)
        {
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "UPDATE CATEGORY SET name = @name WHERE id = @id";
                command.Parameters.AddWithValue("@id", id);
                command.Parameters.AddWithValue("@name", name);
                command.ExecuteNonQuery();
            }

            if (isClose)
            {
                this.ConnectionClose();
            }
        }

        /// <summary>
        /// Changes only isPlay, storing the value as given; new rows from AddVideo and AddMusic
        /// start at 0.
        /// </summary>
        public void UpdateIsPlay(string id, long isPlay, string table)
        {
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "UPDATE " + table + " SET isPlay = @isPlay WHERE id = @id";
                command.Parameters.AddWithValue("@id", id);
                command.Parameters.AddWithValue("@isPlay", isPlay);
                command.ExecuteNonQuery();
            }

            if (isClose)
            {
                this.ConnectionClose();
            }
        }

        /// <summary>
        /// Changes only the title; the other columns and the tags stay as stored.
        /// </summary>
        public void UpdateTitle(string id, string title, string table)
        {
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "UPDATE " + table + " SET title = @title WHERE id = @id";
                command.Parameters.AddWithValue("@id", id);
                command.Parameters.AddWithValue("@title", title);
                command.ExecuteNonQuery();
            }

            if (isClose)
            {
                this.ConnectionClose();
            }

        }

        /// <summary>
        /// Adds a video, or overwrites the one with the same filepath, and then replaces its tags,
        /// all inside one transaction on the connection.
        /// </summary>
        public void AddVideo(VideoInfos videoInfos)
        {
            // Resolved before the connection check. A missing category list or an unknown first
            // name gives 0.
            long category_id = this.SetCategoryId(videoInfos.categories, 1);

            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            long libraryId = 0;
            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    // The id subquery makes this an upsert by filepath. If a row with id 12
                    // already holds the path, the value 12 hits the key and REPLACE rewrites that
                    // row, keeping id 12. If no row holds it, the subquery yields NULL and SQLite
                    // picks the id. Columns not listed, such as timestamp, take the table defaults
                    // in both cases, and isPlay goes back to 0.
                    command.CommandText = "INSERT OR REPLACE INTO VIDEO(id, filepath, videoUrl, extractor, vid, title, description, categories, thumbnail, filesize, duration, isPlay) VALUES ((SELECT id FROM VIDEO WHERE filepath = @filepath), @filepath, @videoUrl, @extractor, @vid, @title, @description, @categories, @thumbnail, @filesize, @duration, @isPlay)";
                    command.Parameters.AddWithValue("@filepath", videoInfos.filepath);
                    command.Parameters.AddWithValue("@videoUrl", videoInfos.videoUrl);
                    command.Parameters.AddWithValue("@extractor", videoInfos.extractor);
                    command.Parameters.AddWithValue("@vid", videoInfos.vid);
                    command.Parameters.AddWithValue("@title", videoInfos.title);
                    command.Parameters.AddWithValue("@description", videoInfos.description);
                    command.Parameters.AddWithValue("@categories", category_id);
                    command.Parameters.AddWithValue("@thumbnail", videoInfos.thumbnail);
                    command.Parameters.AddWithValue("@filesize", videoInfos.filesize);
                    command.Parameters.AddWithValue("@duration", videoInfos.duration);
                    command.Parameters.AddWithValue("@isPlay", 0);
                    command.ExecuteNonQuery();

                    command.CommandText = "SELECT last_insert_rowid()";
                    // last_insert_rowid returns the id just written, whether new or reused, so the
                    // tags attach to that row.
                    libraryId = (long)command.ExecuteScalar();

                    // Zero means no row id came back, and tags are then skipped.
                    if (libraryId != 0)
                    {
                        if (videoInfos.tags != null && videoInfos.tags.Length > 0)
                        {
                            // AddTags runs on this already open connection, so none of the helpers
                            // it calls open or close a connection of their own.
                            this.AddTags(libraryId.ToString(), videoInfos.tags, 1);
                        }
                    }
                }

                transaction.Commit();
            }
            if (isClose)
            {
                this.ConnectionClose();
            }
        }

        /// <summary>
        /// Works like AddVideo against MUSIC, using media type 2 for the category lookup and the
        /// tags.
        /// </summary>
        public void AddMusic(VideoInfos videoInfos)
        {
            long category_id = this.SetCategoryId(videoInfos.categories, 2);

            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            long libraryId = 0;
            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    // The id subquery looks only in MUSIC, so a music row and a video row can hold
                    // the same filepath independently.
                    command.CommandText = "INSERT OR REPLACE INTO MUSIC(id, filepath, videoUrl, extractor, vid, title, description, categories, thumbnail, filesize, duration, isPlay) VALUES ((SELECT id FROM MUSIC WHERE filepath = @filepath), @filepath, @videoUrl, @extractor, @vid, @title, @description, @categories, @thumbnail, @filesize, @duration, @isPlay)";
                    command.Parameters.AddWithValue("@filepath", videoInfos.filepath);
                    command.Parameters.AddWithValue("@videoUrl", videoInfos.videoUrl);
                    command.Parameters.AddWithValue("@extractor", videoInfos.extractor);
                    command.Parameters.AddWithValue("@vid", videoInfos.vid);
                    command.Parameters.AddWithValue("@title", videoInfos.title);
                    command.Parameters.AddWithValue("@description", videoInfos.description);
                    command.Parameters.AddWithValue("@categories", category_id);
                    command.Parameters.AddWithValue("@thumbnail", videoInfos.thumbnail);
                    command.Parameters.AddWithValue("@filesize", videoInfos.filesize);
                    command.Parameters.AddWithValue("@duration", videoInfos.duration);
                    command.Parameters.AddWithValue("@isPlay", 0);
                    command.ExecuteNonQuery();

                    command.CommandText = "SELECT last_insert_rowid()";
                    libraryId = (long)command.ExecuteScalar();

                    if (libraryId != 0)
                    {
                        if (videoInfos.tags != null && videoInfos.tags.Length > 0)
                        {
                            this.AddTags(libraryId.ToString(), videoInfos.tags, 2);
                        }
                    }
                }
                transaction.Commit();
            }
            if (isClose)
            {
                this.ConnectionClose();
            }
        }

        /// <summary>
        /// Adds or replaces a radio recording keyed by file path. Category is fixed at 0, timestamp
        /// comes from startDt, and tags use media type 3. Any exception is written to the console
        /// and rethrown, after a connection opened here is closed.
        /// </summary>
        public void AddRadio(RadioLibraryDBItem item)
        {
            bool isClose = false;
            try
            {
                if (connection == null)
                {
                    this.ConnectionOpen();
                    isClose = true;
                }

                long libraryId = 0;
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        // Unlike the video and music inserts, this one sets timestamp explicitly,
                        // so radio rows sort by startDt in the searches.
                        command.CommandText = "INSERT OR REPLACE INTO RADIO(id, filepath, radioUrl, service, station, title, description, categories, photo, duration, isPlay, pfm, extra, onairtime, timestamp) VALUES ((SELECT id FROM RADIO WHERE filepath = @filepath), @filepath, @radioUrl, @service, @station, @title, @description, @categories, @photo, @duration, @isPlay, @pfm, @extra, @onairtime, @timestamp)";
                        command.Parameters.AddWithValue("@filepath", item.filepath);
                        command.Parameters.AddWithValue("@radioUrl", item.radioUrl);
                        command.Parameters.AddWithValue("@service", item.service);
                        command.Parameters.AddWithValue("@station", item.station);
                        command.Parameters.AddWithValue("@title", item.title);
                        command.Parameters.AddWithValue("@description", item.description);
                        command.Parameters.AddWithValue("@categories", 0);
                        command.Parameters.AddWithValue("@photo", item.photo);
                        command.Parameters.AddWithValue("@duration", item.duration);
                        command.Parameters.AddWithValue("@isPlay", 0);
                        command.Parameters.AddWithValue("@timestamp", item.startDt);
                        command.Parameters.AddWithValue("@pfm", item.pfm);
                        command.Parameters.AddWithValue("@extra", item.extra);
                        command.Parameters.AddWithValue("@onairtime", item.onairtime);
                        command.ExecuteNonQuery();

                        command.CommandText = "SELECT last_insert_rowid()";
                        libraryId = (long)command.ExecuteScalar();
                    }
                    transaction.Commit();
                }

                // Tags are written after the commit, outside the transaction, but still on the
                // same connection.
                if (libraryId != 0)
                {
                    if (item.tags != null && item.tags.Length > 0)
                    {
                        this.AddTags(libraryId.ToString(), item.tags, 3);
                    }
                }

                if (isClose)
                {
                    this.ConnectionClose();
                }
            }
            catch (Exception error)
            {
                Console.WriteLine(error.ToString());
                if (isClose)
                {
                    this.ConnectionClose();
                }
                // A bare throw rethrows the caught exception with its original stack trace.
                throw;
            };
        }

        /// <summary>
        /// Inserts a category name for one media type and returns its new id. It does not check for
        /// an existing row with the same name, so two calls create two ids, and GetCategoryId then
        /// returns whichever row its query reads first.
        /// </summary>
        public long AddCategory(string category, int mediaType)
        {
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            long last_id = 0;

            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "INSERT INTO CATEGORY(name, mediatype) VALUES (@name, @mediatype)";
                    command.Parameters.Add("name", DbType.String);
                    command.Parameters.Add("mediatype", DbType.Int32);
                    command.Parameters["name"].Value = category;
                    command.Parameters["mediatype"].Value = mediaType;
                    command.ExecuteNonQuery();

                    command.CommandText = "SELECT last_insert_rowid()";
                    last_id = (long)command.ExecuteScalar();
                }


                transaction.Commit();
            }

            if (isClose)
            {
                this.ConnectionClose();
            }

            return last_id;
        }

        /// <summary>
        /// Makes the given names the complete tag set of one media row. Existing links for that
        /// media and type are removed first, then each name is found or created in TAG and linked
        /// in TAGMAP. For example, if media 12 had tags a and b, AddTags with {b, c} leaves links
        /// to b and c only; tag a stays in TAG. tags must not be null, and the add methods check
        /// this before calling.
        /// </summary>
        public void AddTags(string libraryId, string[] tags, int mediaType)
        {
            this.ClearTagsByMediaId(libraryId, mediaType);

            long tagId = 0;

            for (int i = 0; i < tags.Length; i++)
            {
                // Null and empty names are skipped. Any other string, including one made only of
                // spaces, is stored as given.
                if (!string.IsNullOrEmpty(tags[i]))
                {
                    tagId = this.GetTagId(tags[i], mediaType);
                    // 0 is GetTagId's not-found value, so a new TAG row is created for this name
                    // and media type.
                    if (tagId == 0)
                    {
                        tagId = this.AddTagDb(tags[i], mediaType);
                    }
                    this.AddTagMapDb(libraryId, tagId, mediaType);
                }
            }
        }

        //メディアに紐づくすべてのタグを削除する
        private void ClearTagsByMediaId(string mediaId, int mediaType)
        {
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                // Removes links only for this media type. A video and a music row that share an id
                // number therefore keep separate tag sets.
                command.CommandText = "DELETE FROM TAGMAP WHERE media_id = @media_id AND mediatype = '" + mediaType + "'";
                command.Parameters.AddWithValue("@media_id", mediaId);
                command.ExecuteNonQuery();
            }

            if (isClose)
            {
                this.ConnectionClose();
            }
        }
        //指定のTagMapが存在するか取得
        private bool isTagMapExist(string mediaId, long tagId, int mediaType)
        {
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            bool isExist = false;
            using (SQLiteCommand command = connection.CreateCommand())
            {
                //既存のTagMapから、指定と一致するデータを探す
                command.CommandText = "SELECT count(*) as cnt  FROM TAGMAP WHERE media_id = @media_id AND tag_id = '" + tagId + "' AND mediatype='" + mediaType + "'";
                command.Parameters.AddWithValue("@media_id", mediaId);
                using (var reader = command.ExecuteReader())
                {
                    // COUNT(*) returns exactly one row, so this loop runs once and the count alone
                    // decides the result.
                    while (reader.Read())
                    {
                        if ((long)reader["cnt"] > 0)
                        {
                            isExist = true;
                        }
                        else
                        {
                            isExist = false;
                        }
                    }
                }
            }

            if (isClose)
            {
                this.ConnectionClose();
            }

            return isExist;
        }
        //ReadしたTagの文字列が存在するかを判別し、Idを返す
        private long GetTagId(string tag, int mediaType)
        {
            long res = 0;
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT id FROM TAG WHERE name = @name AND mediatype='" + mediaType + "'";
                command.Parameters.AddWithValue("@name", tag);
                using (var reader = command.ExecuteReader())
                {
                    // Only the first matching row is read. res stays 0 when nothing matches, and
                    // callers treat 0 as not found because assigned row ids are positive.
                    while (reader.Read())
                    {
                        res = (long)reader["id"];
                        break;
                    }
                }
            }

            if (isClose)
            {
                this.ConnectionClose();
            }

            return res;
        }

        //ReadしたCategoryの文字列が存在するかを判別し、Idを返す
        private long GetCategoryId(string category, int mediaType)
        {
            long res = 0;
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT id FROM CATEGORY WHERE name = @name AND mediatype='" + mediaType + "'";
                command.Parameters.AddWithValue("@name", category);
                using (var reader = command.ExecuteReader())
                {
                    // Only the first matching row is read. 0 is returned when no category of that
                    // name exists for the media type.
                    while (reader.Read())
                    {
                        res = (long)reader["id"];
                        break;
                    }
                }
            }

            if (isClose)
            {
                this.ConnectionClose();
            }

            return res;
        }

        /// <summary>
        /// Looks up only catStrings[0] and never creates a category. For example, {"Live", "Rock"}
        /// gives 0 when "Live" has no row for this media type, even if "Rock" has one.
        /// </summary>
        long SetCategoryId(string[] catStrings, int mediaType)
        {
            string catString = "";
            long category_id = 0;

            if (catStrings != null && catStrings.Length >= 1)
            {
                catString = catStrings[0];
                category_id = GetCategoryId(catString, mediaType);
            }

            return category_id;
        }

        /// <summary>
        /// Inserts a category row with the fixed id 0, the id that SetCategoryId returns and
        /// AddRadio stores for media without a category. category supplies only the row's name, and
        /// the return value is 0 in every case.
        /// </summary>
        public long AddNoCategory(string category, int mediaType)
        {
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "INSERT INTO CATEGORY(id, name, mediatype) VALUES (@id, @name, @mediatype)";
                    command.Parameters.Add("id", DbType.Int32);
                    command.Parameters.Add("name", DbType.String);
                    command.Parameters.Add("mediatype", DbType.Int32);
                    command.Parameters["id"].Value = 0;
                    command.Parameters["name"].Value = category;
                    command.Parameters["mediatype"].Value = mediaType;
                    command.ExecuteNonQuery();
                }


                transaction.Commit();
            }

            if (isClose)
            {
                this.ConnectionClose();
            }

            return 0;
        }

        /// <summary>
        /// Creates a TAG row for the name and media type in its own transaction and returns the new
        /// id. AddTags calls it only after GetTagId finds nothing.
        /// </summary>
        private long AddTagDb(string tag, int mediaType)
        {
            long last_id = 0;
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "INSERT INTO TAG(name, mediatype) VALUES (@name, @mediatype)";
                    command.Parameters.Add("name", DbType.String);
                    command.Parameters.Add("mediatype", DbType.Int32);
                    command.Parameters["name"].Value = tag;
                    command.Parameters["mediatype"].Value = mediaType;
                    command.ExecuteNonQuery();

                    command.CommandText = "SELECT last_insert_rowid()";
                    last_id = (long)command.ExecuteScalar();
                }


                transaction.Commit();
            }
            if (isClose)
            {
                this.ConnectionClose();
            }

            return last_id;
        }

        /// <summary>
        /// Links a media id to a tag id for one media type. With INSERT OR REPLACE, a new row that
        /// breaks one of the table's constraints replaces the conflicting row instead of raising an
        /// error.
        /// </summary>
        private void AddTagMapDb(string mediaId, long tagId, int mediaType)
        {
            bool isClose = false;
            if (connection == null)
            {
                this.ConnectionOpen();
                isClose = true;
            }

            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "INSERT OR REPLACE INTO TAGMAP(media_id, tag_id, mediatype) VALUES (@media_id, @tag_id, @mediatype)";
                    command.Parameters.Add("media_id", DbType.Int64);
                    command.Parameters.Add("tag_id", DbType.Int64);
                    command.Parameters.Add("mediatype", DbType.Int32);
                    command.Parameters["media_id"].Value = mediaId;
                    command.Parameters["tag_id"].Value = tagId;
                    command.Parameters["mediatype"].Value = mediaType;
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
            if (isClose)
            {
                this.ConnectionClose();
            }
        }
    }
}
