/*
 * Tests call the program's SQLite library classes, Library and Notification, against a new
 * database file made for each test. The tests read results as DataView rows by column name (id,
 * title, name, cnt, isRead). The media type string "VIDEO" or "MUSIC" picks the table, and ids
 * move between calls as strings. Item builds the records that are stored, and IdOf finds a stored
 * row's id by its title.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using DogaRec.Common;
using DogaRec.DB.Sqlite;
using Xunit;

/// <summary>
/// The library-database calls that the library and category screens make, and the notifications.
/// </summary>
public class LibraryDbTests
{
    /// <summary>
    /// The vid is the title. A null category stores no categories array, and the tags come from the
    /// params list as given.
    /// </summary>
    static Library.VideoInfos Item(string title, string category = null, params string[] tags) => new Library.VideoInfos
    {
        title = title, description = "about " + title, filepath = "/videos/" + title + ".mp4",
        categories = category == null ? null : new[] { category }, tags = tags, extractor = "test", vid = title,
    };

    /// <summary>
    /// First throws if no row has that title.
    /// </summary>
    static string IdOf(DataView view, string title) =>
        view.Cast<DataRowView>().First(r => r["title"].ToString() == title)["id"].ToString();

    [Fact]
    public void StartCreatesTheTables()
    {
        TestFiles.NewLibraryDb();
        var db = new InitializeDb();
        // The second argument is the table name passed to each assertion, so a failure names the
        // missing table.
        foreach (var table in new[] { "VIDEO", "MUSIC", "RADIO", "CATEGORY", "TAG", "TAGMAP", "NOTIFICATION" })
            Assert.True(db.IsExsitTable(table), table);
    }

    [Fact]
    public void MediaAreAddedListedCountedAndFound()
    {
        TestFiles.NewLibraryDb();
        var library = new Library();
        // AddCategory returns the new id. Items join a category by its name through their
        // categories array.
        var category = library.AddCategory("旅行", 1).ToString();
        library.AddVideo(Item("Alpha trip", "旅行", "sea", "summer"));
        library.AddVideo(Item("Beta talk", null, "sea"));
        library.AddMusic(Item("Gamma song", null, "sea"));

        Assert.Equal(2, library.GetAllMedia("VIDEO").Count);
        Assert.Equal(1, library.GetCount("MUSIC"));
        // Only Alpha is in 旅行, so the count is 1, although Beta is also a video.
        Assert.Equal(1, library.GetCntCategory("VIDEO", category));
        Assert.Equal("Alpha trip", library.SearchMediaByKeyword("VIDEO", "trip", 1)[0]["title"]);
        Assert.Equal("Alpha trip", Assert.Single(library.SearchMediaByCategoryId("VIDEO", category).Cast<DataRowView>())["title"]);
        var tags = library.GetTagsByCategoryId("VIDEO", category, 1);
        // The category's tags are those of its items, so Alpha gives sea and summer, sorted here
        // for a stable order.
        Assert.Equal(new[] { "sea", "summer" }, tags.Cast<DataRowView>().Select(r => r["name"].ToString()).OrderBy(n => n));
        var sea = tags.Cast<DataRowView>().First(r => r["name"].ToString() == "sea")["id"].ToString();
        // Beta talk also has sea but is not in the category
        Assert.Equal("Alpha trip", Assert.Single(library.SearchMediaByTagId("VIDEO", new[] { sea }, category).Cast<DataRowView>())["title"]);
    }

    [Fact]
    public void ItemsAreEditedMarkedPlayedAndDeleted()
    {
        TestFiles.NewLibraryDb();
        var library = new Library();
        library.AddVideo(Item("Alpha"));
        library.AddVideo(Item("Beta"));
        var id = IdOf(library.GetAllMedia("VIDEO"), "Alpha");
        var category = library.AddCategory("旅行", 1).ToString();
        // The edited item is stored with 旅行, which moves Alpha into that category.
        library.UpdateItem(id, Item("Alpha", "旅行"), "VIDEO");
        Assert.Equal(1, library.GetCntCategory("VIDEO", category));

        library.UpdateTitle(id, "Alpha 2", "VIDEO");
        library.UpdateIsPlay(id, 1, "VIDEO");
        var row = library.GetAllMedia("VIDEO").Cast<DataRowView>().First(r => r["id"].ToString() == id);
        Assert.Equal("Alpha 2", row["title"]);
        // SQLite returns integers as 64-bit values, so both sides are compared as long.
        Assert.Equal(1L, Convert.ToInt64(row["isPlay"]));

        library.DelItem(id, "VIDEO");
        Assert.Equal("Beta", Assert.Single(library.GetAllMedia("VIDEO").Cast<DataRowView>())["title"]);
    }

    [Fact]
    public void CategoriesAreAddedRenamedAndDeleted()
    {
        TestFiles.NewLibraryDb();
        var library = new Library();
        var id = library.AddCategory("旅行", 1).ToString();
        library.AddVideo(Item("Alpha", "旅行"));
        library.UpdateCategory(id, "旅");
        // Maps each category name to its media count; 未分類 is listed even when its count is 0.
        var names = library.GetAllCategory("VIDEO", 1).Cast<DataRowView>().ToDictionary(r => r["name"].ToString(), r => Convert.ToInt32(r["cnt"]));
        Assert.Equal(1, names["旅"]);
        Assert.Equal(0, names["未分類"]);

        // the category screen moves its media to 未分類 (0) before deleting it
        library.UpdateMediaCategory(IdOf(library.GetAllMedia("VIDEO"), "Alpha"), "0", "VIDEO");
        // Alpha was moved to category 0 first, so after the delete 未分類 counts it.
        library.DelCategory(id);
        names = library.GetAllCategory("VIDEO", 1).Cast<DataRowView>().ToDictionary(r => r["name"].ToString(), r => Convert.ToInt32(r["cnt"]));
        Assert.False(names.ContainsKey("旅"));
        Assert.Equal(1, names["未分類"]);
    }

    [Fact]
    public void TagsAreSetAndReplaced()
    {
        TestFiles.NewLibraryDb();
        var library = new Library();
        library.AddVideo(Item("Alpha", null, "old"));
        library.AddVideo(Item("Beta", null, "rock'n'roll"));
        var id = IdOf(library.GetAllMedia("VIDEO"), "Alpha");
        // The expected tags are only rock'n'roll and x: the empty name adds no tag, and the
        // earlier tag old is gone.
        library.AddTags(id, new[] { "x", "rock'n'roll", "" }, 1);
        var tags = library.GetTagsByMediaId(1, id).Cast<DataRowView>();
        // Ordinal sorting gives a fixed order for the apostrophe name and x.
        Assert.Equal(new[] { "rock'n'roll", "x" }, tags.Select(r => r["name"].ToString()).OrderBy(n => n, StringComparer.Ordinal));
        // a name with an apostrophe finds its stored tag, so both items share it
        var rock = tags.First(r => r["name"].ToString() == "rock'n'roll")["id"].ToString();
        // Beta stored rock'n'roll when it was added, and Alpha's new tag matched that same row, so
        // one tag id finds both items.
        Assert.Equal(2, library.SearchMediaByTagId("VIDEO", new[] { rock }).Count);
    }

    [Fact]
    public void NotificationsAreAddedListedCountedAndMarkedRead()
    {
        // no database yet: Notification creates its table itself
        Constants.DbFileLibrary = Path.Combine(TestFiles.NewFolder(), "library.db");
        // One minute earlier, so both notifications added below are newer than before.
        var before = DateTime.Now.AddMinutes(-1);
        var notification = new Notification();
        foreach (var title in new[] { "one", "two" })
            notification.Add(new NotificationItem { title = title, msg = title + "!", imgtype = "VIDEO", acttype = "page", actvalue = "library.VIDEO", isRead = false });

        // GetAll(1) yields a single row, although two notifications exist.
        Assert.Single(notification.GetAll(1).Cast<DataRowView>());
        Assert.Equal(2, notification.GetCountNewNotification(before));
        // A time one minute ahead is newer than every notification, so none are counted.
        Assert.Equal(0, notification.GetCountNewNotification(DateTime.Now.AddMinutes(1)));
        var id = notification.GetAll()[0]["id"].ToString();
        notification.UpdateIsRead(id, 1);
        // Both notifications are listed after one is marked read, and only the marked one has
        // isRead 1.
        var rows = notification.GetNotificationItem(before).Cast<DataRowView>().ToList();
        Assert.Equal(2, rows.Count);
        Assert.Equal(1L, Convert.ToInt64(rows.First(r => r["id"].ToString() == id)["isRead"]));
    }

    [Fact]
    public void ListingADatabaseWithoutTablesGivesAnEmptyList()
    {
        Constants.DbFileLibrary = Path.Combine(TestFiles.NewFolder(), "library.db");
        // A new file with no tables gives an empty list, and GetAllMedia must not throw.
        Assert.Empty(new Library().GetAllMedia("VIDEO"));
    }
}
