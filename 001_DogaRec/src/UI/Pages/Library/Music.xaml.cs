/*
 * Shows the music part of the media library as a sortable list held in libraryDataView. Each
 * reset, keyword, category or tag search replaces that view with a new `Library` query for "MUSIC"
 * and then passes through SetMusicLibrary, which fills thumbnail paths, binds the list and
 * re-applies the sort chosen in the menus. The category and tag filters keep their state in
 * selectedCategoryId and selectedTagId, while categoryInfos and tagInfos are rebuilt from the
 * database for the sidebar and the edit popup. Edits such as category, tags, played flag, title or
 * delete write the database first and then patch or remove the matching row in the current view,
 * so the whole list is not reloaded. Imports add each file on a worker task, reload the list on
 * the UI thread, and check a cancel flag that the progress dialog's Closed event sets. Clicking an
 * item plays it in a configured external player or in the main window's player, and holding the
 * button for one second opens the item's context menu.
 */
using DogaRec.DB.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace DogaRec.UI.Pages.Library
{
    using Library = DogaRec.DB.Sqlite.Library;

	/// <summary>
	/// Music.xaml の相互作用ロジック
	/// </summary>
	public partial class Music : System.Windows.Controls.Page, IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// The list currently on screen. Every search or reset replaces it, and edit methods also
        /// change its rows in place so changes show without a reload. SetMusicLibrary writes its
        /// "thumbnail" column.
        /// </summary>
        private DataView libraryDataView;
        private List<CategoryInfo> categoryInfos = new List<CategoryInfo>();
        /// <summary>
        /// The id of the active category filter, compared as a string. Null means no category
        /// filter. The id "0" hides the tag panel and shows the category-selector controls.
        /// </summary>
        private string selectedCategoryId;
        private List<TagInfo> tagInfos = new List<TagInfo>();
        /// <summary>
        /// Ids of the toggled tags, in the order they were selected. They are passed to the tag and
        /// search queries, and SetCategoryView and SearchByCategory start a new list.
        /// </summary>
        private List<String> selectedTagId = new List<string>();
        /// <summary>
        /// Backing field for isTagsAllshow. While false, SetTagView asks for at most "10" tags.
        /// </summary>
        private bool _isTagsAllshow = false;
        private bool _isEditMod = false;
        /// <summary>
        /// Taken once when the page is built. It is used for the player, navigation, toasts and
        /// refreshing the video library pages.
        /// </summary>
        private MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// Created anew on every left press of an item. Button-up or mouse-leave stops it, and
        /// otherwise it fires once after one second.
        /// </summary>
        private DispatcherTimer mouseLeftDownTimer;

        /// <summary>
        /// Both cancel flags are set by the progress dialog's Closed handler and read before each
        /// file is imported.
        /// </summary>
        private bool isImportFilesCanceled = false;
        private bool isImportDirectoryCanceled = false;
        /// <summary>
        /// Set on each press from the click count and read on release. The second release of a
        /// double click therefore does not start playback a second time.
        /// </summary>
        private bool isItemDoubleClick = false;

        public Music()
        {
            InitializeComponent();
            // The defaults are set before the first load, so the SortMusicLivrary call inside
            // ResetMusicLibrary sorts by timestamp, descending.
            MenuSortTargetDate.IsChecked = true;
            MenuSortOrderDesc.IsChecked = true;
            // Load failures are logged, and the page can still be constructed and shown empty.
            try
            {
                // Must run before SetCategorySelectMenu, because the menu is built from
                // categoryInfos, which SetCategoryView fills here.
                ResetMusicLibrary();
                SetCategorySelectMenu();
            }
            catch (Exception ex)
            {
                Common.ErrorLogs.Write(ex, "Library.Music.Music");
            }
        }

        /// <summary>
        /// Loads the full music list and updates both counters. It then rebuilds the category list,
        /// clears and hides the tags by passing "0", and drops the category selection and tag
        /// breadcrumb. The tag id list itself is already emptied by SetCategoryView.
        /// </summary>
        public void ResetMusicLibrary()
        {
            Library lib = new Library();
            libraryDataView = lib.GetAllMedia("MUSIC");
            SetMusicLibrary();
            MusicCount.Text = libraryDataView.Count.ToString();
            // The video counter is filled from a separate count query, because this page only
            // loads music rows.
            VideoCount.Text = lib.GetCount("VIDEO").ToString();
            SetCategoryView();
            SetTagView("0");
            SetEditMediaInfoCategory();
            SetCategorySelected(null);
            SetTagSelected(null);
        }

        public void ResetCategory()
        {
            ResetMusicLibrary();
            SetCategorySelectMenu();
        }

        /// <summary>
        /// Setting the property changes the button arrow and reloads the tag list for the current
        /// category. The media list is not searched again.
        /// </summary>
        public bool isTagsAllshow
        {
            get { return _isTagsAllshow; }
            set
            {
                _isTagsAllshow = value;
                if (_isTagsAllshow)
                {
                    TagsAllShowButton.Content = "▲ すべてのタグを見る";
                }
                else
                {
                    TagsAllShowButton.Content = "▼ すべてのタグを見る";
                }

                // With no category selected there is no tag list to reload.
                if (selectedCategoryId != null)
                {
                    SetTagView(selectedCategoryId);
                }
            }
        }

        /// <summary>
        /// Setting the property writes the EditModeVisibility page resource and restyles the
        /// edit-mode button for the on or off state.
        /// </summary>
        public bool isEditMod
        {
            get
            {
                return _isEditMod;
            }
            set
            {
                _isEditMod = value;
                if (_isEditMod)
                {
                    Resources["EditModeVisibility"] = Visibility.Visible;
                    EditModeButtonText.Text = "編集モード解除";
                    EditModeButton.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF4D4D4D"));
                    EditModeButtonText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
                    EditModeButtonBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD3494D"));
                    EditModeButtonImageBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD3494D"));
                }
                else
                {
                    Resources["EditModeVisibility"] = Visibility.Collapsed;
                    EditModeButtonText.Text = "編集モード";
                    EditModeButton.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
                    // The off state goes back to the theme brushes held in the page resources
                    // instead of fixed colours.
                    EditModeButtonText.Foreground = (Brush)Resources["BaseTextColor"];
                    EditModeButtonBorder.BorderBrush = (Brush)Resources["BaseColor"];
                    EditModeButtonImageBorder.Background = (Brush)Resources["BaseColor"];
                }
            }
        }
        /// <summary>
        /// Gives every row in the current view a thumbnail path. A found file gives its path and a
        /// missing file gives "", so a row never keeps a path to a file that is absent. The view is
        /// then bound, and the sort is re-applied because each search produces a new, unsorted
        /// view.
        /// </summary>
        private void SetMusicLibrary()
        {
            foreach (DataRowView row in libraryDataView)
            {
                // GetMainThubmail can return a path even when no file exists there, so this
                // existence check is what decides the value.
                String thumbnailPath = GetMainThubmail(row["filepath"].ToString());
                if (File.Exists(thumbnailPath))
                {
                    row["thumbnail"] = thumbnailPath;
                }
                else
                {
                    row["thumbnail"] = "";
                }
            }
            MusicItems.DataContext = libraryDataView;

            SortMusicLivrary();
        }

        /// <summary>
        /// Looks for the artwork first as images\&lt;name&gt;.jpg, then
        /// &lt;dir&gt;\&lt;name&gt;.jpg, then images\&lt;name&gt;.webp and images\&lt;name&gt;.png.
        /// For C:\m\song.mp3 the order is C:\m\images\song.jpg, C:\m\song.jpg,
        /// C:\m\images\song.webp, C:\m\images\song.png. If none exists, it returns the second jpg
        /// path. An empty path returns "", and a path that throws is logged and returns whatever
        /// was assigned before the throw.
        /// </summary>
        String GetMainThubmail(string filepath)
        {
            String mainThumbnailPath = "";
            if (!String.IsNullOrEmpty(filepath))
            {
                try
                {
                    var dir = Path.GetDirectoryName(filepath) + "\\images\\";

                    var name = Path.GetFileNameWithoutExtension(filepath);
                    mainThumbnailPath = dir + name + ".jpg";

                    if (!File.Exists(mainThumbnailPath))
                    {
                        var dir2 = Path.GetDirectoryName(filepath);

                        var name2 = Path.GetFileNameWithoutExtension(filepath);
                        mainThumbnailPath = dir2 + "\\" + name2 + ".jpg";

                        if (!File.Exists(mainThumbnailPath))
                        {

                            // At this point the result holds the second jpg path, and the webp and
                            // png candidates replace it only if their files exist.
                            var path = dir + name + ".webp";
                            if (File.Exists(path))
                            {
                                mainThumbnailPath = path;
                            }

                            // The png is checked after the webp, so a png wins when both files
                            // exist.
                            path = dir + name + ".png";
                            if (File.Exists(path))
                            {
                                mainThumbnailPath = path;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.ErrorLogs.Write(ex, "Pages.Library.Music.GetMainThubmail");
                }
            }
            return mainThumbnailPath;
        }

        /// <summary>
        /// Builds a DataView.Sort string such as "title ASC" or "timestamp DESC" from the menu
        /// check states. A later check overrides an earlier one, so if both targets are checked the
        /// date wins, and if both orders are checked descending wins. The breadcrumb text changes
        /// only when one of the order items is checked.
        /// </summary>
        private void SortMusicLivrary()
        {
            if (libraryDataView != null)
            {
                var sortTarget = "timestamp";
                var sortOrder = "DESC";

                if (MenuSortTargetName.IsChecked)
                {
                    sortTarget = "title";
                }
                if (MenuSortTargetDate.IsChecked)
                {
                    sortTarget = "timestamp";
                }
                if (MenuSortOrderAsc.IsChecked)
                {
                    sortOrder = "ASC";
                    breadcrumbSort.Text = "昇順";
                }
                if (MenuSortOrderDesc.IsChecked)
                {
                    sortOrder = "DESC";
                    breadcrumbSort.Text = "降順";
                }

                libraryDataView.Sort = sortTarget + " " + sortOrder;
            }
        }

        /// <summary>
        /// Reloads the categories with their item counts and keeps the checked mark on the category
        /// matching selectedCategoryId. It also empties the tag list and starts a new
        /// selectedTagId, so every caller of this method drops any tag selection.
        /// </summary>
        private void SetCategoryView()
        {
            Library lib = new Library();
            var categories = lib.GetAllCategory("MUSIC", 2);

            // category
            categoryInfos = new List<CategoryInfo>();

            foreach (DataRowView category in categories)
            {
                var categoryItem = new CategoryInfo();
                categoryItem.name = category["name"].ToString();
                categoryItem.id = category["id"].ToString();
                categoryItem.cnt = category["cnt"].ToString();
                // The label joins the name and count with full-width brackets, for example
                // Rock（12）.
                categoryItem.nameWithCnt = category["name"]?.ToString() + "（" + category["cnt"]?.ToString() + "）";
                if (selectedCategoryId != null && selectedCategoryId == categoryItem.id)
                {
                    categoryItem.isChecked = true;
                }
                else
                {
                    categoryItem.isChecked = false;
                }
                // newChecked is the edit popup's choice and is separate from isChecked, the
                // sidebar selection. A rebuild clears it.
                categoryItem.newChecked = false;

                categoryInfos.Add(categoryItem);
            }
            Category.DataContext = categoryInfos;

            // tags
            Tags.DataContext = new List<TagInfo>();
            selectedTagId = new List<string>();
        }

        /// <summary>
        /// For the category "0" it leaves the tag list empty and hides the panel. For any other
        /// category it loads that category's tags and marks those already in selectedTagId. The
        /// panel is shown only when at least one tag comes back.
        /// </summary>
        private void SetTagView(String categoryId)
        {
            // The binding is cleared first, so the early return for "0" leaves no tags from the
            // previous category.
            Tags.DataContext = new List<TagInfo>();

            if (categoryId == "0")
            {
                TagsPanel.Visibility = Visibility.Collapsed;
                return;
            }

            // The count argument is "10" normally and null while isTagsAllshow is true.
            var getCnt = "10";
            if (isTagsAllshow)
            {
                getCnt = null;
            }

            Library lib = new Library();
            var tags = lib.GetTagsByCategoryId("MUSIC", categoryId, 2, getCnt, selectedTagId.ToArray());

            tagInfos = new List<TagInfo>();
            foreach (DataRowView tag in tags)
            {
                var tagItem = new TagInfo();
                tagItem.name = tag["name"].ToString();
                tagItem.id = tag["id"].ToString();
                tagItem.cnt = tag["cnt"].ToString();
                tagItem.isChecked = false;
                // A tag is checked when its id appears anywhere in the selected list.
                foreach (var tagId in selectedTagId)
                {
                    if (tagId == tagItem.id)
                    {
                        tagItem.isChecked = true;
                    }
                }
                tagInfos.Add(tagItem);
            }
            Tags.DataContext = tagInfos;
            if (tagInfos.Count > 0)
            {
                TagsPanel.Visibility = Visibility.Visible;
            }
            else
            {
                TagsPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Replaces the list with keyword results. The category, tag and breadcrumb state are left
        /// as they are.
        /// </summary>
        private void SearchByKeyword(String keyword)
        {
            Library lib = new Library();
            libraryDataView = lib.SearchMediaByKeyword("MUSIC", keyword, 2);
            SetMusicLibrary();
        }

        /// <summary>
        /// The tag selection is emptied before SetTagView, so the tag query for the new category
        /// runs with no selected ids.
        /// </summary>
        private void SearchByCategory(String categoryId)
        {
            Library lib = new Library();
            libraryDataView = lib.SearchMediaByCategoryId("MUSIC", categoryId);
            SetMusicLibrary();
            selectedTagId = new List<string>();
            SetTagView(categoryId);
        }

        /// <summary>
        /// When the last tag has been unchecked, it falls back to a plain search on the category.
        /// Otherwise it searches by all selected tags within the category and reloads the tag list
        /// so its checked states match.
        /// </summary>
        private void SearchByTag()
        {
            if (selectedTagId.Count == 0)
            {
                SearchByCategory(selectedCategoryId);
            }
            else
            {
                Library lib = new Library();
                libraryDataView = lib.SearchMediaByTagId("MUSIC", selectedTagId.ToArray(), selectedCategoryId);
                SetMusicLibrary();
                if (selectedCategoryId != null)
                {
                    SetTagView(selectedCategoryId);
                }
            }
        }

        /// <summary>
        /// Copies one row into a `MusicLibraryItem` and adds the item's tag names with a separate
        /// database query, so each call costs one query.
        /// </summary>
        private Common.MusicLibraryItem SetMusicLibraryItemFromDataRowView(DataRowView row)
        {
            Common.MusicLibraryItem library = new Common.MusicLibraryItem();
            library.id = row["id"].ToString();
            library.filepath = row["filepath"].ToString();
            library.videoUrl = row["videoUrl"].ToString();
            library.extractor = row["extractor"].ToString();
            library.vid = row["vid"].ToString();
            library.title = row["title"].ToString();
            library.description = row["description"].ToString();
            library.categories = row["categories"].ToString();
            library.thumbnail = row["thumbnail"].ToString();
            library.duration = row["duration"].ToString();
            // Any value other than the text "0" counts as played. A DBNull converts to "", so it
            // also gives true.
            if (row["isPlay"].ToString() == "0")
            {
                library.isPlay = false;
            }
            else
            {
                library.isPlay = true;
            }

            Library lib = new Library();
            var tagrows = lib.GetTagsByMediaId(2, library.id);
            List<String> tagList = new List<string>();
            foreach (DataRowView tagRow in tagrows)
            {
                tagList.Add(tagRow["name"].ToString());
            }
            library.tags = tagList.ToArray();
            return library;
        }

        /// <summary>
        /// Clears every category mark and puts the breadcrumb back to its default label, then marks
        /// the given category. Null leaves the page in the unfiltered state. Choosing id "0" also
        /// shows the category selector and its explanation. The list is not searched again here.
        /// </summary>
        private void SetCategorySelected(CategoryInfo selectedCategory)
        {
            selectedCategoryId = null;
            breadcrumbCategory.Text = "追加した音楽";
            Resources["CategorySelecterVisibility"] = Visibility.Collapsed;
            noCategoryExplain.Visibility = Visibility.Collapsed;
            foreach (var categoryItem in categoryInfos)
            {
                categoryItem.isChecked = false;
            }
            if (selectedCategory != null)
            {
                selectedCategory.isChecked = true;
                selectedCategoryId = selectedCategory.id;
                breadcrumbCategory.Text = selectedCategory.name;
                if (selectedCategory.id == "0")
                {
                    Resources["CategorySelecterVisibility"] = Visibility.Visible;
                    noCategoryExplain.Visibility = Visibility.Visible;
                }
            }
        }

        private void SetTagSelected(TagInfo selectedTag)
        {
            breadcrumbTag.Text = "";

            if (selectedTag != null)
            {
                if (selectedTag.isChecked)
                {
                    selectedTagId.Add(selectedTag.id);
                }
                else
                {
                    selectedTagId.Remove(selectedTag.id);
                }

                foreach (var tagId in selectedTagId)
                {
                    foreach (var item in tagInfos)
                    {
                        if (tagId == item.id)
                        {
                            breadcrumbTag.Text += "　＞ " + item.name;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empties the same list object in place and clears the breadcrumb. The tag list and its
        /// checked marks stay unchanged.
        /// </summary>
        private void ResetTagSelected()
        {
            selectedTagId.Clear();
            breadcrumbTag.Text = "";
        }

        /// <summary>
        /// Builds the per-item "move to category" context menu and stores it in the page resources.
        /// The category "0" comes first, checked and followed by a separator, and the rest follow
        /// in categoryInfos order. Each item carries its `CategoryInfo` in Tag for
        /// CategorySelectMenu_Clicked. The menu only reflects categoryInfos as filled by the last
        /// SetCategoryView.
        /// </summary>
        private void SetCategorySelectMenu()
        {
            ContextMenu menu = new ContextMenu();
            foreach (var categoryItem in categoryInfos)
            {
                if (categoryItem.id == "0")
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = categoryItem.name;
                    mi.Tag = categoryItem;
                    mi.IsChecked = true;
                    mi.Click += CategorySelectMenu_Clicked;
                    menu.Items.Add(mi);
                    menu.Items.Add(new Separator());
                }
            }
            foreach (var categoryItem in categoryInfos)
            {
                if (categoryItem.id != "0")
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = categoryItem.name;
                    mi.Tag = categoryItem;
                    mi.Click += CategorySelectMenu_Clicked;
                    menu.Items.Add(mi);
                }
            }
            Resources["CategorySelectMenu"] = menu;
        }

        private void SetEditMediaInfoCategory()
        {
            // The new list is a shallow copy, so the popup and the sidebar share the same
            // `CategoryInfo` objects. Only their newChecked field is used by the popup.
            EditMediaInfoCategoryItems.DataContext = new List<CategoryInfo>(this.categoryInfos);
        }

        /// <summary>
        /// Joins the tags with ", ", so ["a","b"] becomes "a, b". EditMediaInfoExecute splits that
        /// text on commas and trims it, so the round trip keeps the tags.
        /// </summary>
        private void SetEditMediaInfoTags(Common.MusicLibraryItem item)
        {
            var str = new StringBuilder();
            foreach (String tag in item.tags)
            {
                if (str.Length > 0)
                {
                    str.Append(", ");
                }
                str.Append(tag);
            }
            EditMediaInfoTagTextBox.Text = str.ToString();
        }

        /// <summary>
        /// Stores the new category. Under an active category filter the row is removed from the
        /// view. The category counts are then rebuilt, which also drops the tag selection.
        /// </summary>
        private void ChangeMusicCategory(String id, String categories)
        {
            Library lib = new Library();
            lib.UpdateMediaCategory(id, categories, "MUSIC");
            // With no category filter the row stays in the list after the move.
            if (libraryDataView != null && selectedCategoryId != null)
            {
                for (int i = 0; i < libraryDataView.Count; i++)
                {
                    if (libraryDataView[i]["id"].ToString() == id)
                    {
                        libraryDataView.Delete(i);
                    }
                }
            }
            SetCategoryView();
        }

        /// <summary>
        /// Asks for confirmation, deletes the database record, and removes the row from the view
        /// while updating the counter. It then asks separately about the file, but only when the
        /// row was found in the current view. Finally it refreshes the category counts and the
        /// video library in both pages that host it.
        /// </summary>
        private void DeleteMusic(Common.MusicLibraryItem item)
        {
            var confirm = MessageBox.Show(item.title + "\n\nをライブラリから削除しますか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            if (confirm == MessageBoxResult.Yes)
            {
                Library lib = new Library();
                lib.DelItem(item.id, "MUSIC");
                if (libraryDataView != null)
                {
                    for (int i = 0; i < libraryDataView.Count; i++)
                    {
                        if (libraryDataView[i]["id"].ToString() == item.id)
                        {
                            libraryDataView.Delete(i);
                            MusicCount.Text = libraryDataView.Count.ToString();
                            DeleteFile(item.filepath, item.title);
                        }
                    }
                }
                SetCategoryView();
                mainWindow.LibraryPage.VideoPage.ResetVideoLibrary();
                mainWindow.VideoPage.VideoLibraryPage.ResetVideoLibrary();
            }
        }

        /// <summary>
        /// Asks a second time before removing the file from disk. The read-only attribute is
        /// cleared first, because deleting a read-only file with `FileInfo.Delete` throws. A file
        /// that no longer exists is skipped without a message, and other failures are logged and
        /// shown.
        /// </summary>
        private void DeleteFile(String filePath, String title)
        {
            var confirm = MessageBox.Show(title + "\n\nの音楽ファイルも削除しますか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (confirm == MessageBoxResult.Yes)
            {
                try
                {
                    FileInfo file = new FileInfo(filePath);
                    if (file.Exists)
                    {
                        if ((file.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            file.Attributes = FileAttributes.Normal;
                        }
                        file.Delete();
                    }
                }
                catch (Exception ex)
                {
                    Common.ErrorLogs.Write(ex, "Library.Music.DeleteFile:ファイルの削除に失敗しました");
                    Common.ErrorMessage.Show("ファイルの削除に失敗しました");
                }
            }
        }

        /// <summary>
        /// Fills the popup from the item and stores the item in the OK button's Tag, which
        /// EditMediaInfoOKButton_Click reads back.
        /// </summary>
        private void ShowEditMediaInfoPopup(Common.MusicLibraryItem item)
        {
            EditMediaInfoTitle.Text = item.title;
            // Marks the item's current category and clears the others, so values from an earlier
            // popup do not remain set.
            foreach (CategoryInfo categoryItem in EditMediaInfoCategoryItems.Items)
            {
                categoryItem.newChecked = categoryItem.id == item.categories;
            }
            SetEditMediaInfoTags(item);
            EditMediaInfoOKButton.Tag = item;

            // Only one of the two played-state boxes is set, chosen from the item's isPlay.
            if (item.isPlay)
            {
                EditPlayedCheckBox.IsChecked = true;
            }
            else
            {
                EditNotPlayCheckBox.IsChecked = true;
            }
            EditMediaInfoDetailTitleTextBox.Text = item.title;
            EditMediaInfoLayer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Applies the popup in this order: category, when the chosen one differs; tags; played
        /// flag; title. It then patches the displayed row and hides the popup. If several
        /// categories are marked, the last one in the list wins.
        /// </summary>
        private void EditMediaInfoExecute(Common.MusicLibraryItem music)
        {
            CategoryInfo newCategoryInfo = null;
            foreach (CategoryInfo categoryItem in EditMediaInfoCategoryItems.Items)
            {
                if (categoryItem.newChecked == true)
                {
                    newCategoryInfo = categoryItem;
                }
            }
            if (newCategoryInfo != null)
            {
                if (music.categories != newCategoryInfo.id)
                {
                    ChangeMusicCategory(music.id, newCategoryInfo.id);
                }
            }

            // Splits on commas and trims each part, so "a, b ,c" gives a, b and c. An empty box
            // gives one empty string, and the array is passed to AddTags as it is.
            var tagList = EditMediaInfoTagTextBox.Text.Split(',').Select(p => p.Trim()).ToArray();

            Library lib = new Library();
            lib.AddTags(music.id, tagList, 2);
            // The tag list is reloaded so new or changed tags show for the current category.
            if (selectedCategoryId != null)
            {
                SetTagView(selectedCategoryId);
            }

            // An unchecked "played" box stores 0 in both the item and the database.
            if (EditPlayedCheckBox.IsChecked.Value)
            {
                music.isPlay = true;
                lib.UpdateIsPlay(music.id, 1, "MUSIC");
            }
            else
            {
                music.isPlay = false;
                lib.UpdateIsPlay(music.id, 0, "MUSIC");
            }

            // An empty title box leaves the stored title unchanged.
            if (!String.IsNullOrEmpty(EditMediaInfoDetailTitleTextBox.Text))
            {
                lib.UpdateTitle(music.id, EditMediaInfoDetailTitleTextBox.Text, "MUSIC");
            }
            
            // Patches only the first row with the item's id. If ChangeMusicCategory has already
            // removed the row from a filtered view, nothing matches and nothing is patched.
            foreach (DataRowView row in libraryDataView)
            {
                if (row["id"].ToString() == music.id)
                {
                    if (music.isPlay)
                    {
                        row["isPlay"] = 1;
                    }
                    else
                    {
                        row["isPlay"] = 0;
                    }
                    if (!String.IsNullOrEmpty(EditMediaInfoDetailTitleTextBox.Text))
                    {
                        row["title"] = EditMediaInfoDetailTitleTextBox.Text;
                    }
                    if (newCategoryInfo != null)
                    {
                        row["categories"] = newCategoryInfo.id;
                    }
                    break;
                }
            }

            EditMediaInfoLayer.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Updates only the rows shown in the current view and writes nothing to the database.
        /// SetIsPlay is the method here that stores the flag.
        /// </summary>
        public void SetListIsPlay(String id, long isPlay)
        {
            foreach (DataRowView row in libraryDataView)
            {
                if (row["id"].ToString() == id)
                {
                    row["isPlay"] = isPlay;
                }
            }
        }
        private void SetIsPlay(String id, long isPlay, String table)
        {
            Library lib = new Library();
            lib.UpdateIsPlay(id, isPlay, table);
        }

        /// <summary>
        /// Walks from the clicked menu item to its menu through CommandParameter, then to the
        /// StackPanel the menu was placed on, then to that panel's row in Tag. A null at any step
        /// gives a null result, which the menu handlers check.
        /// </summary>
        private Common.MusicLibraryItem GetMusicItemFromContextMenuItem(MenuItem mi)
        {
            Common.MusicLibraryItem item = null;
            if (mi is not null)
            {
                ContextMenu cm = mi.CommandParameter as ContextMenu;
                if (cm is not null)
                {
                    StackPanel panel =
                    cm.PlacementTarget as StackPanel;
                    if (panel is not null)
                    {
                        DataRowView row = panel.Tag as DataRowView;
                        if (row is not null)
                        {
                            item = SetMusicLibraryItemFromDataRowView(row);
                        }
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// The first filter is "no conversion" with the file's own extension and copies the file
        /// with overwrite. The other filters run `Common.VideoConvert` with tag options, and the
        /// completion notice is sent from its ConvertCompleted event. The chosen filter index is
        /// saved after either path, even when the copy fails.
        /// </summary>
        private void ConvertSave(Common.MusicLibraryItem item)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.RestoreDirectory = true;
            dialog.Title = "ファイルを保存";
            dialog.Filter = "無変換|*" + Path.GetExtension(item.filepath) + "|MP3形式|*.mp3|AAC形式|*.m4a|WMA形式|*.wma";
            // FilterIndex counts from 1, so the check for 1 below means the "no conversion" entry.
            dialog.FilterIndex = Properties.Settings.Default.MusicCopyFormatIndex;
            var fileName = item.title;
            fileName = fileName + Path.GetExtension(item.filepath);
            dialog.FileName = fileName;

            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                if (dialog.FilterIndex == 1)
                {
                    try
                    {
                        File.Copy(item.filepath, dialog.FileName, true);
                        SendAnyNotification(item.title, "「" + item.title + "」のコピーが終了しました。", "folder", dialog.FileName, "音楽のコピー完了");
                    }
                    catch (FileNotFoundException)
                    {
                        Common.ErrorMessage.Show("コピー元のファイルが見つからなかったため、コピーに失敗しました。");
                    }
                    catch (DirectoryNotFoundException)
                    {
                        Common.ErrorMessage.Show("コピー先のフォルダが存在しないため、コピーに失敗しました。");
                    }
                    catch (UnauthorizedAccessException)
                    {
                        Common.ErrorMessage.Show("コピー先のファイルへのアクセスが拒否されたため、コピーに失敗しました。");
                    }
                    catch (Exception)
                    {
                        Common.ErrorMessage.Show("コピーに失敗しました。");
                    }
                }
                else
                {
                    try
                    {
                        Common.VideoConvert convert = new Common.VideoConvert();
                        convert.ConvertCompleted += (s, e) => { SendAnyNotification(item.title, "「" + item.title + "」のコピーが終了しました。", "folder", dialog.FileName, "音楽のコピー完了"); };
                        // The category name is looked up by the item's category id and is null
                        // when no category matches.
                        var mp3Options = Common.ID3.GetMusicFfmpegOptions(item.title, categoryInfos.FirstOrDefault(c => c.id == item.categories)?.name, item.extractor, DateTime.Now);
                        convert.Start(item.filepath, dialog.FileName, "MUSIC", mp3Options, true, false, null);

                    }
                    catch (Exception ex)
                    {
                        Common.ErrorLogs.Write(ex, "Radio.ConvertSave:コピーに失敗しました");
                        Common.ErrorMessage.Show("コピーに失敗しました。");
                    }
                }
                Properties.Settings.Default.MusicCopyFormatIndex = dialog.FilterIndex;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Builds the stored notification with a fixed title and image type and marks it as read.
        /// The caller's title is used only for the toast.
        /// </summary>
        private Common.NotificationItem SetAnyNotification(String title, String msg, String actiontype, String actvalue)
        {
            Common.NotificationItem anyNoti = new Common.NotificationItem();
            anyNoti.title = "音楽";
            anyNoti.imgtype = "music";
            anyNoti.msg = msg;
            anyNoti.acttype = actiontype;
            anyNoti.actvalue = actvalue;
            anyNoti.isRead = true;
            anyNoti.isImportant = false;
            return anyNoti;
        }
        /// <summary>
        /// Stores the notification, then shows a toast. The action parameters are added only when
        /// actvalue is non-empty, so the error notices sent with "" carry none.
        /// </summary>
        private void SendAnyNotification(String title, String msg, String actiontype, String actvalue, String toastMsg)
        {
            var notification = SetAnyNotification(title, msg, actiontype, actvalue);
            var noti = new DB.Sqlite.Notification();
            noti.Add(notification);

            Dictionary<String, String> param = new Dictionary<String, String>();
            if (!String.IsNullOrEmpty(actvalue))
            {
                param.Add("action", actiontype);
                param.Add("actvalue", actvalue);
            }

            var toast = new Common.Toast(mainWindow);
            toast.Send(toastMsg, title, param);
        }

        /// <summary>
        /// Imports the picked files one by one. Each database insert runs on a worker task, and
        /// after each await the list is reloaded on the UI thread so new items appear during the
        /// import. Cancel is checked only before each file, so a file already in progress finishes.
        /// The "finished" notification is sent even after a cancel.
        /// </summary>
        private async void ShowImportFilesDialog()
        {
            var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog("音声ファイル選択");
            dialog.RestoreDirectory = true;
            dialog.Multiselect = true;
            dialog.Filters.Add(new Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogFilter("音声ファイル", "*.mp3;*.flv;*.m4a;*.wav"));
            var result = dialog.ShowDialog();
            if (result == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                if (dialog.FileNames.Count() > 0)
                {
                    this.isImportFilesCanceled = false;
                    DogaRec.UI.Pages.Others.ProgressDialog pd = new Others.ProgressDialog();
                    // Closed also fires when the loop itself closes the dialog, but by then the
                    // loop has ended.
                    pd.Closed += (s, e) => { this.isImportFilesCanceled = true; };

                    pd.TitleTextBlock.Text = "ファイルインポート";
                    var cntall = dialog.FileNames.Count();
                    pd.ProgressBar.Maximum = cntall;
                    pd.Show();
                    // The counter starts at 1, so the first file shows [1/N] and fills the bar to
                    // 1 of N.
                    var cnt = 1;
                    foreach (var filePath in dialog.FileNames)
                    {
                        if (this.isImportFilesCanceled)
                        {
                            break;
                        }

                        pd.ProgressText.Text = "[" + cnt + "/" + cntall + "] " + Path.GetFileNameWithoutExtension(filePath) + "をインポート";
                        pd.ProgressBar.Value = cnt;
                        await this.ImportFileAsync(filePath);
                        // A full reload after each file also clears any category and tag
                        // selection.
                        ResetMusicLibrary();
                        cnt++;
                    }
                    pd.Close();
                    this.SendAnyNotification("音楽", "インポートが終了しました", "page", "library.MUSIC", "インポートが終了しました");
                }
            }
        }
        /// <summary>
        /// Collects every matching file under all the selected folders, including subfolders,
        /// before importing anything. Any error while listing, such as a folder that cannot be
        /// read, stops the whole import with a message, and nothing is imported.
        /// </summary>
        private async void ShowImportDirectoryDialog()
        {
            var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog("ディレクトリを選択");
            dialog.IsFolderPicker = true;
            dialog.RestoreDirectory = true;
            dialog.Multiselect = true;
            var result = dialog.ShowDialog();
            if (result == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                if (dialog.FileNames.Count() > 0)
                {
                    this.isImportDirectoryCanceled = false;
                    DogaRec.UI.Pages.Others.ProgressDialog pd = new Others.ProgressDialog();
                    pd.Closed += (s, e) => { this.isImportDirectoryCanceled = true; };

                    pd.TitleTextBlock.Text = "ファイルインポート";
                    pd.ProgressText.Text = "音声ファイルを検索中";
                    pd.Show();

                    List<String> filePaths = new List<String>();
                    try
                    {
                        foreach (var folderPath in dialog.FileNames)
                        {
                            // Only files whose names end in .mp3, .flv, .m4a or .wav, in any case, are
                            // kept. This mirrors the file-picker filter used in ShowImportFilesDialog.
                            var _filePaths = Directory.EnumerateFiles(folderPath, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".flv", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".m4a", StringComparison.OrdinalIgnoreCase) ||s.EndsWith(".wav", StringComparison.OrdinalIgnoreCase));
                            filePaths.AddRange(_filePaths);
                        }
                    }
                    catch (Exception ex)
                    {
                        pd.Close();
                        Common.ErrorLogs.Write(ex, "Library.Music.ShowImportDirectoryDialog");
                        Common.ErrorMessage.Show("インポートに失敗しました");
                        return;
                    }

                    // When no files match, the count is 0, the loop does nothing, and the
                    // "finished" notification is still sent.
                    var cntall = filePaths.Count();
                    pd.ProgressBar.Maximum = cntall;
                    var cnt = 1;
                    foreach (var filePath in filePaths)
                    {
                        if (this.isImportDirectoryCanceled)
                        {
                            break;
                        }
                        pd.ProgressText.Text = "[" + cnt + "/" + cntall + "] " + Path.GetFileNameWithoutExtension(filePath) + "をインポート";
                        pd.ProgressBar.Value = cnt;
                        await this.ImportFileAsync(filePath);
                        ResetMusicLibrary();
                        cnt++;
                    }
                    pd.Close();
                    this.SendAnyNotification("音楽", "インポートが終了しました", "page", "library.MUSIC", "インポートが終了しました");
                }
            }
        }

        /// <summary>
        /// Runs ImportFile off the UI thread so the progress dialog keeps updating. ImportFile
        /// touches no controls.
        /// </summary>
        private async Task ImportFileAsync(String filePath)
        {
            await Task.Run(() => { ImportFile(filePath); });
        }

        /// <summary>
        /// Each imported file gets its file name without extension as the title, an empty
        /// description and the category "0".
        /// </summary>
        private void ImportFile(String filePath)
        {
            var library = new Library();
            var media = new Library.VideoInfos();
            media.title = Path.GetFileNameWithoutExtension(filePath);
            media.description = "";
            media.categories = new String[] { "0" };
            media.filepath = filePath;
            library.AddMusic(media);
        }

        /// <summary>
        /// Choosing "0" in the menu does nothing. For any other category, the row comes from the
        /// Button the menu was opened on, which CategorySelectMenu_MouseEnter sets as the placement
        /// target. The category changes only if it differs from the current one.
        /// </summary>
        private void CategorySelectMenu_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            CategoryInfo categoryInfo = (CategoryInfo)mi.Tag;
            if (categoryInfo.id != "0")
            {
                DataRowView row = ((Button)((ContextMenu)mi.Parent).PlacementTarget).Tag as DataRowView;
                Common.MusicLibraryItem library = SetMusicLibraryItemFromDataRowView(row);
                if (library.categories != categoryInfo.id)
                {
                    ChangeMusicCategory(library.id, categoryInfo.id);
                }
            }
        }

        /// <summary>
        /// Starts a one-second timer on each press, and if the button is still held when it fires,
        /// the item's context menu opens as a long-press menu. The press also records whether it
        /// was part of a double click.
        /// </summary>
        private void MusicItem_MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            var music = ((StackPanel)sender).Tag;

            this.mouseLeftDownTimer = new DispatcherTimer();
            this.mouseLeftDownTimer.Interval = TimeSpan.FromSeconds(1.0);
            this.mouseLeftDownTimer.Tick += (s, args) =>
            {
                this.mouseLeftDownTimer.Stop();
                StackPanel itemPanel = sender as StackPanel;
                // Setting the placement target to the panel lets GetMusicItemFromContextMenuItem
                // read the row from the panel's Tag.
                itemPanel.ContextMenu.PlacementTarget = sender as StackPanel;
                itemPanel.ContextMenu.IsOpen = true; ;
            };
            this.mouseLeftDownTimer.Start();

            if (e.ClickCount >= 2)
            {
                this.isItemDoubleClick = true;
            }
            else
            {
                this.isItemDoubleClick = false;
            }
        }
        /// <summary>
        /// Stops the long-press timer and closes the menu. It then plays the item unless this
        /// release ends a double click.
        /// </summary>
        private void MusicItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.mouseLeftDownTimer != null)
            {
                this.mouseLeftDownTimer.Stop();
            }
            ((StackPanel)sender).ContextMenu.IsOpen = false;

            if (this.isItemDoubleClick)
            {
                return;
            }

            var music = ((StackPanel)sender).Tag as DataRowView;

            // The setting is used only when it names an existing file. That program is started
            // with the quoted file path as its only argument.
            if (!String.IsNullOrEmpty(Properties.Settings.Default.SavePlayaerDirectory)
                && System.IO.File.Exists(Properties.Settings.Default.SavePlayaerDirectory))
            {
                //指定のプレイヤーソフトにパスを渡して再生
                var cmd = Properties.Settings.Default.SavePlayaerDirectory;
                var arg = "\"" + music["filepath"].ToString() + "\"";
                ProcessStartInfo processStartInfo = new ProcessStartInfo
                {
                    FileName = cmd,
                    Arguments = arg,
                };
                Process.Start(processStartInfo);
            }
            else
            {
                // The row's position in the current, sorted view lets the player start at this
                // item and treat the whole view as its playlist.
                var index = ((System.Collections.IList)this.libraryDataView).IndexOf(music);
                mainWindow.LinePlayer.PlayListFile(libraryDataView, index, "MUSIC");
                SetIsPlay(music["id"].ToString(), 1, "MUSIC");
            }
            // Both paths mark the displayed row as played, but only the built-in player path
            // writes the flag to the database.
            music["isPlay"] = 1;
        }

        private void MusicItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.mouseLeftDownTimer != null)
            {
                this.mouseLeftDownTimer.Stop();
            }
        }

        /// <summary>
        /// Switches to the video library inside whichever host page is currently shown.
        /// </summary>
        private void VideoLiblaryButton_Click(object sender, RoutedEventArgs e)
        {
            if (mainWindow.MainContentFrame.Content == mainWindow.VideoPage)
            {
                mainWindow.VideoPage.NavigateSubPage("libraryvideo");
            }
            else
            {
                mainWindow.LibraryPage.NavigateSubPage("libraryvideo");
            }
        }

        private void MusicLiblaryButton_Click(object sender, RoutedEventArgs e)
        {
            ResetMusicLibrary();
            SetCategorySelected(null);
        }

        /// <summary>
        /// An empty keyword shows the full list again.
        /// </summary>
        private void KeywordSearchButton_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(KeywordTextBox.Text))
            {
                SearchByKeyword(KeywordTextBox.Text);
            }
            else
            {
                ResetMusicLibrary();
            }
        }

        private void KeywordTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (!String.IsNullOrEmpty(KeywordTextBox.Text))
                {
                    SearchByKeyword(KeywordTextBox.Text);
                }
                else
                {
                    ResetMusicLibrary();
                }
            }
        }

        /// <summary>
        /// Searches on each edit while there is text. Emptying the box does not bring back the full
        /// list here; Enter or the search button do that.
        /// </summary>
        private void KeywordTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!String.IsNullOrEmpty(KeywordTextBox.Text))
            {
                SearchByKeyword(KeywordTextBox.Text);
            }
        }

        /// <summary>
        /// The search runs first, which loads the category's list and its tags. The selection marks
        /// and breadcrumb are then set, and finally the tag selection is cleared.
        /// </summary>
        private void CategoryButton_Click(object sender, RoutedEventArgs e)
        {
            var category = (sender as System.Windows.Controls.Primitives.ToggleButton).Tag as CategoryInfo;

            if (category != null)
            {
                SearchByCategory(category.id);
                SetCategorySelected(category);
                ResetTagSelected();
            }
        }

        /// <summary>
        /// SetTagSelected updates selectedTagId first, then the list is searched again within the
        /// selected category.
        /// </summary>
        private void TagButton_Click(object sender, RoutedEventArgs e)
        {
            var tag = (sender as System.Windows.Controls.Primitives.ToggleButton).Tag as TagInfo;

            if (tag != null)
            {
                SetTagSelected(tag);
                if (selectedCategoryId.Length > 0)
                {
                    SearchByTag();
                }
            }
        }

        /// <summary>
        /// Opens the button's own menu on a left click, placed at the button.
        /// </summary>
        private void SortButton_Click(object sender, RoutedEventArgs e)
        {
            var contextMenu = SortButton.ContextMenu;
            contextMenu.PlacementTarget = sender as Button;
            contextMenu.IsOpen = true;
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            var contextMenu = ImportButton.ContextMenu;
            contextMenu.PlacementTarget = sender as Button;
            contextMenu.IsOpen = true;
        }

        private void ImportFilesButton_Click(object sender, RoutedEventArgs e)
        {
            ShowImportFilesDialog();
        }

        private void ImportDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            ShowImportDirectoryDialog();
        }

        /// <summary>
        /// The menu opens on hover, with the button as its placement target, so
        /// CategorySelectMenu_Clicked can read the row from the button's Tag.
        /// </summary>
        private void CategorySelectMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            var button = sender as Button;
            var contextMenu = button.ContextMenu;
            contextMenu.PlacementTarget = button;
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// These four handlers make each pair of sort menu items act as a radio group by setting
        /// both check states themselves, then re-sort.
        /// </summary>
        private void MenuSortTargetName_Click(object sender, RoutedEventArgs e)
        {
            MenuSortTargetName.IsChecked = true;
            MenuSortTargetDate.IsChecked = false;
            SortMusicLivrary();
        }
        private void MenuSortTargetDate_Click(object sender, RoutedEventArgs e)
        {
            MenuSortTargetName.IsChecked = false;
            MenuSortTargetDate.IsChecked = true;
            SortMusicLivrary();
        }
        private void MenuSortOrderAsc_Click(object sender, RoutedEventArgs e)
        {
            MenuSortOrderAsc.IsChecked = true;
            MenuSortOrderDesc.IsChecked = false;
            SortMusicLivrary();
        }
        private void MenuSortOrderDesc_Click(object sender, RoutedEventArgs e)
        {
            MenuSortOrderAsc.IsChecked = false;
            MenuSortOrderDesc.IsChecked = true;
            SortMusicLivrary();
        }

        /// <summary>
        /// Flipping the property also reloads the tag list.
        /// </summary>
        private void TagsAllShowButton_Click(object sender, RoutedEventArgs e)
        {
            if (isTagsAllshow)
            {
                isTagsAllshow = false;
            }
            else
            {
                isTagsAllshow = true;
            }
        }

        private void EditModeButton_Click(object sender, RoutedEventArgs e)
        {
            if (isEditMod)
            {
                isEditMod = false;
            }
            else
            {
                isEditMod = true;
            }
        }

        /// <summary>
        /// The edit-mode buttons carry their item's row in Tag.
        /// </summary>
        private void EditModeDeleteMediaButton_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = ((Button)sender).Tag as DataRowView;
            Common.MusicLibraryItem music = SetMusicLibraryItemFromDataRowView(row);
            DeleteMusic(music);
        }

        private void EditModeMediaInfoEditButton_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = ((Button)sender).Tag as DataRowView;
            Common.MusicLibraryItem music = SetMusicLibraryItemFromDataRowView(row);
            ShowEditMediaInfoPopup(music);
        }

        private void EditMediaInfoLayerCloseButton_Click(object sender, RoutedEventArgs e)
        {
            EditMediaInfoLayer.Visibility = Visibility.Hidden;
        }

        private void EditMediaInfoCancelButton_Click(object sender, RoutedEventArgs e)
        {
            EditMediaInfoLayer.Visibility = Visibility.Hidden;
        }

        private void EditMediaInfoOKButton_Click(object sender, RoutedEventArgs e)
        {
            // This is the item that ShowEditMediaInfoPopup stored in the button's Tag.
            Common.MusicLibraryItem music = (Common.MusicLibraryItem)((Button)sender).Tag;
            EditMediaInfoExecute(music);
        }

        /// <summary>
        /// Each tab shows its own panel and collapses the other two.
        /// </summary>
        private void EditMediaInfoCategoryTabButton_Click(object sender, RoutedEventArgs e)
        {
            EditMediaInfoCategoryPanel.Visibility = Visibility.Visible;
            EditMediaInfoTagPanel.Visibility = Visibility.Collapsed;
            EditMediaInfoDetailPanel.Visibility = Visibility.Collapsed;
        }

        private void EditMediaInfoTagTabButton_Click(object sender, RoutedEventArgs e)
        {
            EditMediaInfoCategoryPanel.Visibility = Visibility.Collapsed;
            EditMediaInfoTagPanel.Visibility = Visibility.Visible;
            EditMediaInfoDetailPanel.Visibility = Visibility.Collapsed;
        }

        private void EditMediaInfoDetailTabButton_Click(object sender, RoutedEventArgs e)
        {
            EditMediaInfoCategoryPanel.Visibility = Visibility.Collapsed;
            EditMediaInfoTagPanel.Visibility = Visibility.Collapsed;
            EditMediaInfoDetailPanel.Visibility = Visibility.Visible;
        }

        private void EditMusicCategoryHyperlink_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage(PageName.Library, LibraryPageName.CategoryEdit);
        }

        private void MenuItem_Copy_Click(object sender, RoutedEventArgs e)
        {
            var music = GetMusicItemFromContextMenuItem(sender as MenuItem);
            if(music is not null)
            {
                ConvertSave(music);
            }
        }
        /// <summary>
        /// Any exception from the iTunes call becomes a stored notification and an error toast.
        /// </summary>
        private void MenuItem_AddiTunes_Click(object sender, RoutedEventArgs e)
        {
            var music = GetMusicItemFromContextMenuItem(sender as MenuItem);
            if (music is not null)
            {
                try
                {
                    Common.iTunes.AddFile(music.filepath);
                }
                catch
                {
                    SendAnyNotification(music.title, "「" + music.title + "」のiTunes登録に失敗しました。", "error", "", "動画のiTunes登録に失敗");
                }
            }
        }

        private void MenuItem_Edit_Click(object sender, RoutedEventArgs e)
        {
            var music = GetMusicItemFromContextMenuItem(sender as MenuItem);
            if (music is not null)
            {
                ShowEditMediaInfoPopup(music);
            }
        }

        private void MenuItem_Delete_Click(object sender, RoutedEventArgs e)
        {
            var music = GetMusicItemFromContextMenuItem(sender as MenuItem);
            if (music is not null)
            {
                DeleteMusic(music);
            }
        }

        /// <summary>
        /// Moves focus to the scroll viewer and reports the page view as "Library/" plus the class
        /// name, for example Library/Music, along with the main window's physicalAddress.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            PageScrollViewer.Focus();
            Common.WebAnalytics.Send("Library/" + this.GetType().Name, this.mainWindow.physicalAddress);
        }
    }
}
