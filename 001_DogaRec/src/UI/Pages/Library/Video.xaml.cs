/*
 * Runs the video library page. It loads video rows from the SQLite library into a DataView bound
 * to VideoItems, fills in each row's thumbnail path, sorts the rows by the sort menu, and filters
 * them by keyword, category or selected tags. Category and tag lists are rebuilt from the database
 * into CategoryInfo and TagInfo lists, and their isChecked flags together with selectedCategoryId
 * and selectedTagId hold the current filter. Item events play a video on click, open the context
 * menu after a one-second press and animate thumbnails on hover. Editing, deletion, saving or
 * conversion, music conversion and import all write through DB.Sqlite.Library and then refresh the
 * view, the counters and, where music changes, the music pages on the main window.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Data;
using System.Text;
using System.Linq;
using System.IO;
using DogaRec.Properties;
using DogaRec.Common;
using DogaRec.DB.Sqlite;
using static DogaRec.UI.Pages.Library.Index;
using System.ServiceModel.Channels;

namespace DogaRec.UI.Pages.Library
{
    using Settings = DogaRec.Properties.Settings;

    /// <summary>
    /// Video.xaml の相互作用ロジック
    /// </summary>
    public partial class Video : Page
    {

        /// <summary>
        /// Read once when the page is built. The music pages, video player, navigation and toasts
        /// are all reached through it, so the page must be created after
        /// Application.Current.MainWindow holds a MainWindow.
        /// </summary>
        MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// The result set shown in VideoItems. Every load or search replaces it. Edits to the
        /// thumbnail, isPlay, title and categories columns are written into its rows in place, so
        /// the bound list updates without a new query.
        /// </summary>
        DataView libraryDataView;
        /// <summary>
        /// Id of the category that is filtering the list, or null when the whole library is shown.
        /// Id "0" is the uncategorized category throughout this page.
        /// </summary>
        string selectedCategoryId;
        /// <summary>
        /// Bound to the Category panel and rebuilt by SetCategoryView. The category menu and the
        /// edit popup's category list are also built from it.
        /// </summary>
        List<CategoryInfo> categoryInfos = new List<CategoryInfo>();
        /// <summary>
        /// Tags shown for the current category. SetTagSelected looks names up here to build the
        /// breadcrumb.
        /// </summary>
        List<TagInfo> tagInfos = new List<TagInfo>();
        /// <summary>
        /// Ids of the tags that are toggled on, in the order they were chosen. The breadcrumb
        /// follows this order.
        /// </summary>
        List<string> selectedTagId = new List<string>();
        /// <summary>
        /// Backing field of isTagsAllshow. False keeps the tag query limited to "10".
        /// </summary>
        bool _isTagsAllshow = false;
        /// <summary>
        /// Backing field of isEditMod.
        /// </summary>
        bool _isEditMod = false;

        /// <summary>
        /// Timer of the hover animation that is running, or null when none is. A new timer is
        /// created on every hover, so an older frame lookup can tell that it is stale.
        /// </summary>
        DispatcherTimer thumbnailAnimationTimer;
        /// <summary>
        /// Frame paths of the running animation, as returned by GetVideoThumbnailImages.
        /// </summary>
        string[] thumbnailAnimationImages;

        /// <summary>
        /// Long-press timer, created again on each left press. Stopping it on release, enter or
        /// leave keeps the context menu from opening.
        /// </summary>
        DispatcherTimer mouseLeftDownTimer;


        /// <summary>
        /// Set by the progress dialog's Closed handler. The file import loop checks it before each
        /// file.
        /// </summary>
        bool isImportFilesCanceled;
        /// <summary>
        /// Same role as isImportFilesCanceled, for the folder import loop.
        /// </summary>
        bool isImportDirectoryCanceled;

        bool isItemDoubleClick;//アイテムをダブルクリックされたか

        public Video()
        {

            InitializeComponent();

            // These defaults are set before the first load, so the first SortVideoLivrary run
            // sorts by timestamp, newest first.
            this.MenuSortTargetDate.IsChecked = true;
            this.MenuSortOrderDesc.IsChecked = true;

            // A failure while loading is logged and the page is still created, with whatever was
            // bound before the exception.
            try {
                ResetVideoLibrary();
                SetCategorySelectMenu();
            }
            catch(Exception ex) {
                ErrorLogs.Write(ex, "Library.Video.Video");
            }


        }

        /// <summary>
        /// 動画ライブラリをセット
        /// </summary>
        public void ResetVideoLibrary()
        {
            // A full reload from the database. It queries all VIDEO media, binds and sorts the
            // rows, updates both counters, rebuilds the category list and the edit popup's
            // categories, and then clears the category and tag selection.
            var library = new DB.Sqlite.Library();
            this.libraryDataView = library.GetAllMedia("VIDEO");
            SetVideoLibrary();
            this.VideoCount.Text = libraryDataView.Count.ToString();
            this.MusicCount.Text = library.GetCount("MUSIC").ToString();
            // SetCategoryView marks a category as checked using selectedCategoryId, which still
            // holds the old selection here. SetCategorySelected(null) below then unchecks every
            // item and clears the field.
            SetCategoryView();
            // Passing "0" makes SetTagView hide the tag panel, because no category is selected
            // after a reset.
            SetTagView("0");
            // Must come after SetCategoryView, because the popup list is copied from the
            // categoryInfos that call rebuilds.
            SetEditMediaInfoCategory();

            SetCategorySelected(null);
            // With null, only the tag breadcrumb is emptied. selectedTagId was already replaced by
            // SetCategoryView.
            SetTagSelected(null);
        }

        /// <summary>
        /// 音楽ライブラリのカウント数を更新
        /// </summary>
        public void ResetMusicLibraryCount()
        {
            // Only the counter text changes. The music rows themselves belong to the music pages.
            var library = new DB.Sqlite.Library();
            this.MusicCount.Text = library.GetCount("MUSIC").ToString();
        }

        /// <summary>
        /// カテゴリのセット
        /// </summary>
        public void ResetCategory()
        {
            ResetVideoLibrary();
            // The menu is built from categoryInfos, so it must be rebuilt after ResetVideoLibrary
            // has refreshed that list.
            SetCategorySelectMenu();
        }

        /// <summary>
        /// すべてのタグを見る
        /// </summary>
        public bool isTagsAllshow
        {
            get { return _isTagsAllshow; }
            set
            {
                // Setting the value relabels the button. When a category is selected, the tags are
                // queried again so the new limit shows at once; with no category, the next
                // category click applies it.
                _isTagsAllshow = value;
                if (_isTagsAllshow)
                {
                    TagsAllShowButton.Content = "▲ すべてのタグを見る";
                }
                else
                {
                    TagsAllShowButton.Content = "▼ すべてのタグを見る";
                }

                if (this.selectedCategoryId != null)
                {
                    SetTagView(this.selectedCategoryId);
                }
            }
        }

        /// <summary>
        /// 編集モード
        /// </summary>
        public bool isEditMod
        {
            get { return _isEditMod; }
            set
            {
                // The EditModeVisibility resource drives the edit-only controls, so changing it
                // affects every element that looks up that key. The button colors change as well
                // to show the mode.
                _isEditMod = value;
                if (_isEditMod)
                {
                    Resources["EditModeVisibility"] = Visibility.Visible;
                    this.EditModeButtonText.Text = "編集モード解除";
                    this.EditModeButton.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF4D4D4D"));
                    this.EditModeButtonText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
                    this.EditModeButtonBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD3494D"));
                    this.EditModeButtonImageBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD3494D"));
                }
                else
                {
                    Resources["EditModeVisibility"] = Visibility.Collapsed;
                    this.EditModeButtonText.Text = "編集モード";
                    this.EditModeButton.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
                    // Leaving edit mode restores the button from the page's base brush resources
                    // rather than from fixed colors.
                    this.EditModeButtonText.Foreground = (SolidColorBrush)Resources["BaseTextColor"];
                    this.EditModeButtonBorder.BorderBrush = (SolidColorBrush)Resources["BaseColor"];
                    this.EditModeButtonImageBorder.Background = (SolidColorBrush)Resources["BaseColor"];
                }
            }
        }

        /// <summary>
        /// 動画ライブラリリストへセットするビデオのアイテム情報を取得
        /// </summary>
        private void SetVideoLibrary()
        {
            // Each row's thumbnail column is filled from GetMainThubmail. A path that does not
            // exist is stored as an empty string, so no row holds a missing file path.
            foreach (DataRowView row in libraryDataView)
            {
                if(row["filepath"] != null)
                {
                    string thumbPath = GetMainThubmail(row["filepath"].ToString());
                    if (File.Exists(thumbPath))
                    {
                        row["thumbnail"] = thumbPath;
                    }
                    else
                    {
                        row["thumbnail"] = "";
                    }
                }
            }

            // The binding is set after the rows are filled, and sorting comes last so the current
            // menu choice applies to the new view.
            VideoItems.DataContext = libraryDataView;

            SortVideoLivrary();
        }

        /// <summary>
        /// メインのサムネイル画像のパスを取得
        /// </summary>
        private string GetMainThubmail(string filepath)
        {
            // Looks for images\<name>.jpg beside the video, then <name>.jpg in the video's own
            // folder, then images\<name>.webp and images\<name>.png; a PNG found there wins over a
            // WebP. For D:\v\clip.mp4 with only D:\v\images\clip.png present, the result is
            // D:\v\images\clip.png. With no image present the result is D:\v\clip.jpg, which does
            // not exist, so callers check File.Exists. An empty path gives an empty string.
            string thumb_img = "";
            if (!string.IsNullOrEmpty(filepath))
            {
                try
                {
                    //まずトップのサムネイルを探して存在しなければそれ以外を取得するvideos/images/{動画と同じ名前}.jpg
                    string imagesDir = Path.GetDirectoryName(filepath) + @"\images\";
                    string img_filename = Path.GetFileNameWithoutExtension(filepath);
                    thumb_img = imagesDir + img_filename + ".jpg";

                    if (!File.Exists(thumb_img))
                    {
                        //動画と同じファイルパスs※Dogakopiの標準動画プレイヤーで表示していたサムネイルの場所
                        string dogakopi_img = Path.GetDirectoryName(filepath);
                        string dogakopi_filename = Path.GetFileNameWithoutExtension(filepath);
                        thumb_img = dogakopi_img + "\\" + dogakopi_filename + ".jpg";

                        if (!File.Exists(thumb_img))
                        {
                            var otherImg = imagesDir + img_filename + ".webp";
                            if (File.Exists(otherImg))
                            {
                                thumb_img = otherImg; //WebP
                            }

                            otherImg = imagesDir + img_filename + ".png";
                            if (File.Exists(otherImg))
                            {
                                thumb_img = otherImg; //PNG
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    // A path error is logged, and the path built up to that point is returned.
                    ErrorLogs.Write(e, "Pages.Library.Video.GetMainThubmail", null);
                }
            }
            return thumb_img;
        }

        /// <summary>
        /// 動画ライブラリをソートする
        /// </summary>
        private void SortVideoLivrary()
        {
            if (this.libraryDataView != null)
            {
                // Builds a DataView sort expression such as "title ASC" or "timestamp DESC". Date
                // is checked after name, so date wins if both are checked. With neither checked,
                // the defaults give timestamp DESC. The breadcrumb text changes only when one of
                // the order items is checked.
                string s_column = "timestamp";
                string s_order = "DESC";

                if(this.MenuSortTargetName.IsChecked) s_column = "title";
                if (this.MenuSortTargetDate.IsChecked) s_column = "timestamp";

                if (this.MenuSortOrderAsc.IsChecked)
                {
                    s_order = "ASC";
                    this.breadcrumbSort.Text = "昇順";
                }
                if (this.MenuSortOrderDesc.IsChecked)
                {
                    s_order = "DESC";
                    this.breadcrumbSort.Text = "降順";
                }

                //ソートをかける
                this.libraryDataView.Sort = s_column + " " + s_order;
            }
        }

        /// <summary>
        /// ビデオのカテゴリを設定
        /// </summary>
        private void SetCategoryView()
        {
            // Category rows carry a cnt column. nameWithCnt joins the name and the count in
            // full-width parentheses; for example, name Anime with cnt 12 gives "Anime（12）".
            DB.Sqlite.Library library = new DB.Sqlite.Library();
            DataView dt = library.GetAllCategory("VIDEO", 1);
            categoryInfos = new List<CategoryInfo>();

            foreach (DataRowView row in dt)
            {
                CategoryInfo item = new CategoryInfo();
                item.name = row["name"].ToString();
                item.id = row["id"].ToString();
                item.cnt = row["cnt"].ToString();
                item.nameWithCnt = row["name"]?.ToString() + "（" + row["cnt"]?.ToString() + "）";
                // Keeps the current category highlighted when the list is rebuilt, for example
                // after a category change or a deletion.
                if(this.selectedCategoryId != null && this.selectedCategoryId == item.id)
                {
                    item.isChecked = true;
                }
                else
                {
                    item.isChecked = false;
                }
                item.newChecked = false;
                categoryInfos.Add(item);
            }
            // Rebuilding the categories also empties the tag list and the selected tag ids. A
            // caller that wants tags shown must call SetTagView afterwards.
            Category.DataContext = categoryInfos;
            Tags.DataContext = new List<TagInfo>();
            selectedTagId = new List<string>();
        }

        /// <summary>
        /// ビデオのタグを設定
        /// </summary>
        private void SetTagView(string categoryId)
        {
            // The list is cleared first, so an early return or an empty result never leaves the
            // previous category's tags on screen.
            Tags.DataContext = new List<TagInfo>();
            if(categoryId == "0")
            {
                //カテゴリ未設定の場合はタグを非表示
                this.TagsPanel.Visibility = Visibility.Collapsed;
                return;
            }

            // The limit passed to the tag query is "10" by default, and null when the all-tags
            // button is on.
            string s_tagsCnt = "10";
            //すべてのタグを表示ボタンが押されていたら
            if (isTagsAllshow)
            {
                s_tagsCnt = null;
            }

            DB.Sqlite.Library library = new DB.Sqlite.Library();
            // The selected tag ids are passed with the query. Each returned tag is marked checked
            // when its id is among them.
            DataView dt = library.GetTagsByCategoryId("VIDEO", categoryId, 1, s_tagsCnt, selectedTagId.ToArray());
            tagInfos = new List<TagInfo>();

            foreach (DataRowView row in dt)
            {
               TagInfo item = new TagInfo();
                item.name = row["name"].ToString();
                item.id = row["id"].ToString();
                item.cnt = row["cnt"].ToString();
                item.isChecked = false;

                foreach (string id in selectedTagId)
                {
                    if (id == item.id)
                    {
                        item.isChecked = true;
                    }
                }
                tagInfos.Add(item);
            }
            
            Tags.DataContext = tagInfos;

            // The tag panel is shown only when the category returned at least one tag.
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
        /// 検索する
        /// </summary>
        private void SearchByKeyword(string keyword)
        {
            // A keyword search replaces the view but leaves the category and tag selection state
            // as it was.
            DB.Sqlite.Library library = new DB.Sqlite.Library();
            libraryDataView = library.SearchMediaByKeyword("VIDEO",keyword,1);
            SetVideoLibrary();
        }

        /// <summary>
        /// 検索する
        /// </summary>
        private void SearchByCategory(string categoryId)
        {
            DB.Sqlite.Library library = new DB.Sqlite.Library();
            // The rows are loaded first. The selected tags are cleared before SetTagView, so no
            // tag from an earlier category goes into the tag query.
            this.libraryDataView = library.SearchMediaByCategoryId("VIDEO", categoryId);
            SetVideoLibrary();

            this.selectedTagId = new List<string>();  //タグを初期化
            SetTagView(categoryId);  //タグを更新
        }

        /// <summary>
        /// タグで検索する
        /// </summary>
        private void SearchByTag()
        {
            //タグが選択されていない場合はカテゴリ検索とする
            if (this.selectedTagId.Count == 0)
            {
                SearchByCategory(this.selectedCategoryId);
                return;
            }

            DB.Sqlite.Library library = new DB.Sqlite.Library();
            // The selected tag ids are combined with the current category id. The tag list is then
            // queried again so that checks and counts match the new result.
            this.libraryDataView = library.SearchMediaByTagId("VIDEO", this.selectedTagId.ToArray(), this.selectedCategoryId);
            SetVideoLibrary();
            if (this.selectedCategoryId != null)
            {
                SetTagView(this.selectedCategoryId);  //タグを更新
            }
        }

        /// <summary>
        /// ◆動画ライブラリのビデオアイテムにDataRowViewのデータをセットする
        /// </summary>
        private VideoLibraryItem SetVideoLibraryItemFromDataRowView(DataRowView row)
        {
            // Copies a view row into a VideoLibraryItem and reloads its tag names from the
            // database. If a column is missing or the lookup throws, the error is logged and the
            // item is returned with only the fields set so far.
            var item = new VideoLibraryItem();

            try
            {
                item.id = row["id"].ToString();
                item.filepath = row["filepath"].ToString();
                item.videoUrl = row["videoUrl"].ToString();
                item.extractor = row["extractor"].ToString();
                item.vid = row["vid"].ToString();
                item.title = row["title"].ToString();
                item.description = row["description"].ToString();
                item.categories = row["categories"].ToString();
                item.thumbnail = row["thumbnail"].ToString();
                item.duration = row["duration"].ToString();
                // Any isPlay value other than "0" is read as played.
                if (row["isPlay"].ToString() == "0")
                {
                    item.isPlay = false;
                }
                else
                {
                    item.isPlay = true;
                }

                //タグ情報のみ探して取得しなおす
                var library = new DB.Sqlite.Library();
                // Tag names come from a separate query on every call, so each hover, click or menu
                // action on an item runs one tag lookup.
                var dt = library.GetTagsByMediaId(1, item.id);
                List<string> tags = new List<string>();
                foreach (DataRowView tagRow in dt)
                {
                    tags.Add(tagRow["name"].ToString());
                }
                item.tags = tags.ToArray();
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "DogaRec.UI.Pages.Library.Video.ImportFile", null);
            }

            return item;
        }

        /// <summary>
        /// カテゴリが選択された時の見た目を設定
        /// </summary>
        private void SetCategorySelected(CategoryInfo selectedCategory)
        {
            // All visual selection state is reset first and then applied only for the given
            // category. A null argument therefore means the whole library, with the default
            // breadcrumb.
            this.selectedCategoryId = null;
            this.breadcrumbCategory.Text = "追加した動画";
            Resources["CategorySelecterVisibility"] = Visibility.Collapsed;
            noCategoryExplain.Visibility = Visibility.Collapsed;

            foreach (CategoryInfo item in categoryInfos)
            {
                item.isChecked = false;
            }

            if (selectedCategory != null)
            {
                selectedCategory.isChecked = true;
                this.selectedCategoryId = selectedCategory.id;
                this.breadcrumbCategory.Text = selectedCategory.name;

                // Only the uncategorized category shows the category selector and the explanation
                // text.
                if (selectedCategory.id == "0")
                {
                    Resources["CategorySelecterVisibility"] = Visibility.Visible;
                    noCategoryExplain.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// タグが選択された時の見た目を設定
        /// </summary>
        private void SetTagSelected(TagInfo selectedTag)
        {
            // Adds or removes the tag's id in selectedTagId according to its current isChecked
            // flag. The breadcrumb is then rebuilt from all selected ids in selection order; for
            // example, ids 3 then 1 give " ＞ name3 ＞ name1". Ids not found in tagInfos add
            // nothing. A null argument only clears the breadcrumb.
            this.breadcrumbTag.Text = "";
            if (selectedTag != null)
            {
                if (selectedTag.isChecked)
                {
                    //選択されたタグにチェック
                    selectedTagId.Add(selectedTag.id);
                }
                else
                {
                    //選択されたタグのチェックを外す
                    selectedTagId.Remove(selectedTag.id);
                }

                //パンくず部分にタグを表示する
                foreach (string id in selectedTagId)
                {
                    foreach (TagInfo item in tagInfos)
                    {
                        if (id == item.id)
                        {
                            this.breadcrumbTag.Text += "　＞ " + item.name;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// タグを初期化
        /// </summary>
        private void ResetTagSelected()
        {
            // Used after a category click. The tag list itself was already rebuilt by
            // SearchByCategory.
            selectedTagId.Clear();
            this.breadcrumbTag.Text = "";
        }

        /// <summary>
        /// カテゴリ選択メニューをセット
        /// </summary>
        private void SetCategorySelectMenu()
        {
            // The uncategorized entry (id "0") comes first, checked and followed by a separator,
            // then every other category in list order. Each menu item carries its CategoryInfo in
            // Tag for CategorySelectMenu_Clicked, and the finished menu is stored as the
            // CategorySelectMenu page resource.
            ContextMenu contextMenu = new ContextMenu();
            foreach (CategoryInfo item in categoryInfos)
            {
                if(item.id == "0")
                {
                    var mi = new MenuItem();
                    mi.Header = item.name;
                    mi.Tag = item;
                    mi.IsChecked = true;
                    mi.Click += CategorySelectMenu_Clicked;

                    contextMenu.Items.Add(mi);
                    contextMenu.Items.Add(new Separator());
                }
            }
            foreach (CategoryInfo item in categoryInfos)
            {
                if(item.id != "0")
                {
                    var mi = new MenuItem();
                    mi.Header = item.name;
                    mi.Tag = item;
                    mi.Click += CategorySelectMenu_Clicked;

                    contextMenu.Items.Add(mi);
                }
            }
            Resources["CategorySelectMenu"] = contextMenu;
        }

        /// <summary>
        /// 編集メニューのカテゴリラジオボタンをセット
        /// </summary>
        private void SetEditMediaInfoCategory()
        {
            // The popup gets its own list, but the list holds the same CategoryInfo objects, whose
            // newChecked flags the popup sets.
            this.EditMediaInfoCategoryItems.DataContext = new List<CategoryInfo>(categoryInfos);
        }

        /// <summary>
        /// 編集メニューのタグをセット
        /// </summary>
        private void SetEditMediaInfoTags(VideoLibraryItem item)
        {
            // Joins the tag names with ", "; for example, ["a","b"] becomes "a, b".
            // EditMediaInfoExecute splits this same form on commas and trims each part.
            StringBuilder sb = new StringBuilder();
            foreach (string tag in item.tags)
            {
                if (sb.Length > 0) sb.Append(", ");
                sb.Append(tag);
            }
            this.EditMediaInfoTagTextBox.Text = sb.ToString();
        }

        /// <summary>
        /// 動画のカテゴリを変更する
        /// </summary>
        private void ChangeVideoCategory(string id,string categories)
        {
            //categoryIdを更新
            DB.Sqlite.Library library = new DB.Sqlite.Library();
            // The database is updated first. The view changes only while a category filter is
            // active, because the moved item then no longer belongs to the category on screen; in
            // the full library the row stays. The category list is rebuilt afterwards for the new
            // counts, which also clears the tags.
            library.UpdateMediaCategory(id, categories, "VIDEO");

            //ライブラリビューをリセット
            if (this.libraryDataView != null)
            {
                //カテゴリを選択中のときのみ一覧からアイテム削除
                if (this.selectedCategoryId != null)
                {
                    for (var i = 0; i < libraryDataView.Count; i++)
                    {
                        if (libraryDataView[i]["id"].ToString() == id)
                        {
                            libraryDataView.Delete(i);
                        }
                    }
                }

            }
            SetCategoryView();
        }

        /// <summary>
        /// 動画を削除する
        /// </summary>
        private void DeleteVideo(VideoLibraryItem item)
        {
            // After confirmation, the database entry is removed before anything else. Declining
            // the file deletion, or a failed deletion, still leaves the video out of the library.
            if (MessageBox.Show(item.title + "\n\nをライブラリから削除しますか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                //削除処理
                DB.Sqlite.Library library = new DB.Sqlite.Library();
                library.DelItem(item.id, "VIDEO");

                //ライブラリビューをリセット
                if (this.libraryDataView != null)
                {
                    // The prompt to delete the file appears only when the item's row is found in
                    // the current view. VideoCount then shows the number of rows left in the view.
                    for (int i = 0; i < this.libraryDataView.Count; i++)
                    {
                        if (this.libraryDataView[i]["id"].ToString() == item.id)
                        {
                            this.libraryDataView.Delete(i);
                            this.VideoCount.Text = libraryDataView.Count.ToString();
                            DeleteFile(item.filepath, item.title);
                        }
                    }
                }

                SetCategoryView();  //カウント数を変更するため

                mainWindow.LibraryPage.MusicPage.ResetMusicLibrary();  //ライブラリページ内にある音楽ライブラリも変更するため
                mainWindow.VideoPage.MusicLibraryPage.ResetMusicLibrary();  //動画ページ内にある音楽ライブラリも変更するため
            }
        }

        /// <summary>
        /// ファイルを削除する
        /// </summary>
        private void DeleteFile(string filePath, string title)
        {
            // The file gets a separate prompt. A read-only attribute is cleared first because
            // FileInfo.Delete refuses read-only files. Any failure is logged and reported to the
            // user.
            if (MessageBox.Show(title + "\n\nの動画ファイルも削除しますか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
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
                catch (Exception e)
                {
                    //ライブラリ情報は削除済み
                    ErrorLogs.Write(e, "Library.Video.DeleteFile:ファイルの削除に失敗しました");
                    ErrorMessage.Show("ファイルの削除に失敗しました");
                }
            }
        }

        /// <summary>
        /// アイテムの編集ポップアップを表示する
        /// </summary>
        private void ShowEditMediaInfoPopup(VideoLibraryItem item)
        {
            // Fills the popup from the item: title, category flags, tag text, played state and
            // editable title. The item is stored in the OK button's Tag, where
            // EditMediaInfoOKButton_Click reads it back.
            this.EditMediaInfoTitle.Text = item.title;

            // Only the matching entry is set to true; the others are cleared, so newChecked flags
            // left over from earlier popups do not remain.
            foreach (CategoryInfo info in this.EditMediaInfoCategoryItems.Items)
            {
                info.newChecked = info.id == item.categories;
            }
            SetEditMediaInfoTags(item);

            this.EditMediaInfoOKButton.Tag = item;


            // One of the two boxes is set to true here. The played state read later comes from
            // EditPlayedCheckBox alone.
            if (item.isPlay)  //再生・未再生
            {
                this.EditPlayedCheckBox.IsChecked = true;
            }
            else
            {
                this.EditNotPlayCheckBox.IsChecked = true;
            }
            this.EditMediaInfoDetailTitleTextBox.Text = item.title;

            this.EditMediaInfoLayer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// アイテムの編集処理
        /// </summary>
        private void EditMediaInfoExecute(VideoLibraryItem video)
        {

            // If several categories are flagged, the last one in list order wins. With none
            // flagged, the category stays unchanged.
            CategoryInfo newCategory = null;
            foreach (CategoryInfo info in this.EditMediaInfoCategoryItems.Items)
            {
                if (info.newChecked)
                {
                    newCategory = info;
                }
            }
            //カテゴリの更新。
            if (newCategory != null && video.categories != newCategory.id) //新しく選択したカテゴリとカテゴリが違う場合のみ
            {
                ChangeVideoCategory(video.id, newCategory.id);
            }
            //タグの更新
            string[] tags = this.EditMediaInfoTagTextBox.Text.Split(',').Select(p => p.Trim()).ToArray();
            // The tag text is split on commas and each part trimmed; for example, "a, b ,c" gives
            // ["a","b","c"] and empty text gives one empty string. Everything is passed to AddTags
            // for this media id.
            DB.Sqlite.Library library = new DB.Sqlite.Library();
            library.AddTags(video.id, tags, 1);
            // Tags are queried again only inside a category, because without one the tag panel is
            // hidden.
            if (this.selectedCategoryId != null)
            {
                SetTagView(this.selectedCategoryId);  //タグを更新
            }

            // Every OK writes the played state to both the item and the database, whether or not
            // it changed.
            if (this.EditPlayedCheckBox.IsChecked.Value)  //再生・未再生
            {
                video.isPlay = true;
                library.UpdateIsPlay(video.id, 1, "VIDEO");
            }
            else
            {
                video.isPlay = false;
                library.UpdateIsPlay(video.id, 0, "VIDEO");
            }

            // An empty title is never written to the database, nor to the row below.
            if (!string.IsNullOrEmpty(this.EditMediaInfoDetailTitleTextBox.Text))
            {
                library.UpdateTitle(video.id, this.EditMediaInfoDetailTitleTextBox.Text, "VIDEO");
            }

            // Copies the saved values into the matching view row so the list updates without a
            // reload. If ChangeVideoCategory already removed the row under a category filter, no
            // row matches and nothing changes.
            foreach (DataRowView row in libraryDataView)
            {
                if (row["id"].ToString() == video.id)
                {
                    if (video.isPlay)
                    {
                        row["isPlay"] = 1;
                    }
                    else
                    {
                        row["isPlay"] = 0;
                    }
                    if (!string.IsNullOrEmpty(this.EditMediaInfoDetailTitleTextBox.Text))
                    {
                        row["title"] = this.EditMediaInfoDetailTitleTextBox.Text;
                    }
                    if (newCategory != null)
                    {
                        row["categories"] = newCategory.id;
                    }
                    break;
                }
            }

            this.EditMediaInfoLayer.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 動画ライブラリリストの特定のアイテムの再生状態を変更
        /// </summary>
        public void SetListIsPlay(string id,long isPlay)
        {
            // Only the first row with this id is changed, and only in the view. The database is
            // not written here.
            foreach (DataRowView row in libraryDataView)
            {
                if (row["id"].ToString() == id)
                {
                    row["isPlay"] = isPlay;
                    return;
                }
            }
        }

        /// <summary>
        /// 動画ライブラリリストの特定のアイテムのタイトルを変更
        /// </summary>
        private void SetListTitle(string id, string title)
        {
            // Same pattern as SetListIsPlay, for the title column. It changes the view only.
            foreach (DataRowView row in libraryDataView)
            {
                if (row["id"].ToString() == id)
                {
                    row["title"] = title;
                    return;
                }
            }
        }

        /// <summary>
        /// Writes the played state to the database only. table is the media table name, such as
        /// "VIDEO".
        /// </summary>
        private void SetIsPlay(string id,long isPlay,string table)
        {
            DB.Sqlite.Library library = new DB.Sqlite.Library();
            library.UpdateIsPlay(id,isPlay, table);
        }

        /// <summary>
        /// 動画のサムネイルのファイルパスならびきパスの配列
        /// </summary>
        public async Task<string[]> GetVideoThumbnailImagesAsync(string path)
        {
            // The directory lookup runs on a thread-pool thread, so hovering does not wait on disk
            // access on the UI thread.
            return await Task.Run(() => GetVideoThumbnailImages(path));
        }
        /// <summary>
        /// Frames are the .jpg files in images\&lt;video name&gt;\ beside the video, top folder
        /// only; for example, D:\v\clip.mp4 gives D:\v\images\clip\*.jpg. The result is null when
        /// the folder does not exist and an empty array when it holds no JPEGs. Directory.GetFiles
        /// does not promise any order.
        /// </summary>
        private string[] GetVideoThumbnailImages(string path)
        {
            //パスを考察
            var dir = Path.GetDirectoryName(path) + @"\images\" + Path.GetFileNameWithoutExtension(path) + @"\";

            string[] files = null;
            if (Directory.Exists(dir))
            {
                files = Directory.GetFiles(dir, "*.jpg", SearchOption.TopDirectoryOnly);
            }

            return files;
        }

        /// <summary>
        /// While the pointer is over an item, its thumbnail cycles through the frame images once a
        /// second.
        /// </summary>
        private async void VideoThumbnailAnimation(DataRowView row)
        {
            // Only one animation runs at a time. Entering a new item stops the timer of the
            // previous one. The timer is set before the lookup, so a lookup that ends after the
            // pointer left or moved on (the field no longer holds this timer) starts nothing.
            if (this.thumbnailAnimationTimer != null)
            {
                this.thumbnailAnimationTimer.Stop();
            }
            var timer = new DispatcherTimer();
            thumbnailAnimationTimer = timer;

            // The item is built only to get the file path. This also runs one tag query per hover.
            var item = SetVideoLibraryItemFromDataRowView(row);
            var images = await GetVideoThumbnailImagesAsync(item.filepath);
            if (this.thumbnailAnimationTimer != timer)
            {
                return;
            }
            this.thumbnailAnimationImages = images;

            // With no frames, null or empty, the timer is never started and the main thumbnail
            // stays.
            if (this.thumbnailAnimationImages != null && this.thumbnailAnimationImages.Length > 0)
            {

                thumbnailAnimationTimer.Interval = TimeSpan.FromSeconds(1);

                // cnt is shared by the first-frame code below and the Tick closure. With three
                // frames, frame 0 shows at once and cnt becomes 1; the ticks then show frames 1,
                // 2, 0, 1 and so on, as cnt wraps to 0 when it reaches the length.
                int cnt = 0;
                thumbnailAnimationTimer.Tick += new EventHandler((object s, EventArgs args) => {
                    if(this.thumbnailAnimationImages != null )
                    {
                        if (this.thumbnailAnimationImages.Length > cnt)
                        {
                            // Tick runs on the dispatcher thread, so Invoke runs the row change
                            // synchronously. A failing assignment is ignored and cnt still moves
                            // on.
                            this.Dispatcher.Invoke(new Action(() => {
                                try
                                {
                                    row["thumbnail"] = this.thumbnailAnimationImages[cnt];
                                }
                                catch (Exception e)
                                {

                                }
                            }));
                            cnt++;
                        }

                        if (this.thumbnailAnimationImages.Length <= cnt)
                        {
                            cnt = 0;
                        }
                    }
                    
                });

                try
                {
                    // The first frame is shown immediately rather than after one interval.
                    row["thumbnail"] = this.thumbnailAnimationImages[cnt];
                }
                catch (Exception e)
                {

                }
                cnt++;
                if (this.thumbnailAnimationImages.Length <= cnt)
                {
                    cnt = 0;
                }

                thumbnailAnimationTimer.Start();
            }
        }
        /// <summary>
        /// Runs when the pointer leaves an item. It stops and drops the timer, then puts the row
        /// back on its main thumbnail if that file exists. If no animation was running, nothing
        /// changes; if no main thumbnail exists, the last frame shown stays.
        /// </summary>
        private void StopVideoThumbnailAnimation(DataRowView row)
        {
            if (this.thumbnailAnimationTimer != null)
            {
                this.thumbnailAnimationTimer.Stop();
                this.thumbnailAnimationTimer = null;

                try
                {
                    var item = SetVideoLibraryItemFromDataRowView(row);
                    string mainThumb = GetMainThubmail(item.filepath);
                    if (File.Exists(mainThumb))
                    {
                        row["thumbnail"] = mainThumb;
                    }
                }
                catch(Exception e)
                {
                    ErrorLogs.Write(e, "Library.Video.StopVideoThumbnailAnimation");
                }

            }
        }

        /// <summary>
        /// ◆コンテクストメニューから押されたアイテムを取得する
        /// </summary>
        private VideoLibraryItem GetVideoItemFromContextMenuItem(MenuItem mi)
        {
            // Follows the menu item to its CommandParameter, expected to be its ContextMenu, then
            // to the menu's StackPanel PlacementTarget and its Tag row. Any missing link gives
            // null, and every menu handler checks for null before acting.
            VideoLibraryItem item = null;
            if (mi != null)
            {
                var cm = mi.CommandParameter as ContextMenu;
                if (cm != null)
                {
                    var panel = cm.PlacementTarget as StackPanel;
                    if (panel != null)
                    {
                        var row = panel.Tag as DataRowView;
                        if (row != null)
                        {
                            item = SetVideoLibraryItemFromDataRowView(row);
                        }
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// 動画の保存（形式を指定）
        /// </summary>
        /// <param name="item">保存する動画</param>
        private void ConvertSave(VideoLibraryItem item)
        {
            // The order of the filter list defines FilterIndex, which starts at 1. Entry 1 copies
            // without conversion and keeps the source's own extension; entries 2 to 7 are
            // conversion targets. The last index used is read from settings and saved back after
            // any accepted dialog, whether the copy or conversion succeeded or not.
            var dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.RestoreDirectory = true;
            dialog.Title = "ファイルを保存";
            dialog.Filter = "無変換|*" + Path.GetExtension(item.filepath)
                            + "|MP4形式|*.mp4"
                            + "|WMV形式|*.wmv"
                            + "|iPhone/iPad向け(M4V形式)|*.m4v"
                            + "|音楽(MP3形式)|*.mp3"
                            + "|音楽(AAC形式)|*.m4a"
                            + "|WMA形式|*.wma";

            dialog.FileName = item.title;
            dialog.FilterIndex = Settings.Default.VideoCopyFormatIndex;  //前回指定した保存フォーマット
            if (dialog.ShowDialog() == true)
            {
                //無変換ならそのままコピー、それ以外はffmpegで変換
                if (dialog.FilterIndex == 1)
                {
                    //無変換
                    try
                    {
                        // A plain copy overwrites an existing target. The notification is sent
                        // only after File.Copy returns.
                        File.Copy(item.filepath, dialog.FileName, true);

                        //トースト
                        SendAnyNotification(item.title, "「" + item.title + "」のコピーが終了しました。", "folder", dialog.FileName, "動画のコピー完了");
                    }
                    catch (FileNotFoundException)
                    {
                        ErrorMessage.Show("コピー元のファイルが見つからなかったため、コピーに失敗しました。");
                    }
                    catch (DirectoryNotFoundException)
                    {
                        ErrorMessage.Show("コピー先のフォルダが存在しないため、コピーに失敗しました。");
                    }
                    catch (UnauthorizedAccessException)
                    {
                        ErrorMessage.Show("コピー先のファイルへのアクセスが拒否されたため、コピーに失敗しました。");
                    }
                    catch (Exception e)
                    {
                        // Any other copy error gets the generic message and is not logged.
                        ErrorMessage.Show("コピーに失敗しました。");
                    }
                }
                else
                {
                    //変換
                    try
                    {
                        //変換後
                        VideoConvert vc = new VideoConvert();
                        // Completion comes through ConvertCompleted, so the notification follows
                        // the end of the conversion, not the call that starts it.
                        vc.ConvertCompleted += new EventHandler((s, e) => {

                            SendAnyNotification(item.title, "「" + item.title + "」のコピーが終了しました。", "folder", dialog.FileName, "動画のコピー完了");

                        });
                        // The metadata options get the title, the name of the item's category
                        // (null when no category id matches), the extractor and the current time.
                        var addMetaOption = ID3.GetVideoFfmpegOptions(item.title, categoryInfos.FirstOrDefault(c => c.id == item.categories)?.name, item.extractor, System.DateTime.Now);
                        // MP3 and M4A targets are started as MUSIC. Every other extension is
                        // started as VIDEO.
                        if (Path.GetExtension(dialog.FileName) == ".mp3" || Path.GetExtension(dialog.FileName) == ".m4a")
                        {
                            //動画から変換
                            vc.Start(item.filepath, dialog.FileName, "MUSIC", addMetaOption, true, false);
                        }
                        else
                        {
                            //動画から変換
                            vc.Start(item.filepath, dialog.FileName, "VIDEO", addMetaOption, true, false);
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorLogs.Write(e, "Video.ConvertSave:コピーに失敗しました");
                        ErrorMessage.Show("コピーに失敗しました。");
                    }
                }

                //フォーマットを記憶
                Settings.Default.VideoCopyFormatIndex = dialog.FilterIndex;
                // Saved right away, so the chosen format is remembered even if the app ends before
                // the conversion finishes.
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// 動画から音楽ライブラリへ変換する
        /// </summary>
        private void ConvertToMusicLibrary(VideoLibraryItem item)
        {
            // The output name is the source file name with .mp3 added and with characters invalid
            // in file names removed; for example, clip.mp4 becomes clip.mp3.
            var title = Path.GetFileNameWithoutExtension(item.filepath);
            title = title + ".mp3";

            //ファイル名に使えない文字を除去
            foreach (var c in System.IO.Path.GetInvalidFileNameChars())
            {
                title = title.Replace(c.ToString(), "");
            }

            FfmpegController ffm = new FfmpegController();
            string opt = "-vn -acodec libmp3lame -f mp3";

            try
            {
                //与えられた変数で音声ファイルパスを構成（　"/MUSIC/" + サイト名 + "_" + videoId + 標準ファイル名;）
                string musicDir = Settings.Default.SaveDirectory + "\\MUSIC\\" + item.extractor + "_" + item.vid;
                // Without an extractor, the target folder is MUSIC\others. For example, extractor
                // site and vid 123 give <SaveDirectory>\MUSIC\site_123\clip.mp3. Characters
                // invalid in paths are then removed from the folder path.
                if (string.IsNullOrEmpty(item.extractor))
                {
                    musicDir = Settings.Default.SaveDirectory + "\\MUSIC\\others";
                }

                foreach (var c in System.IO.Path.GetInvalidPathChars())
                {
                    musicDir = musicDir.Replace(c.ToString(), "");
                }

                var filePath = musicDir + "\\" + title.Replace("/", "_");

                //サムネイル
                var oldImg = GetMainThubmail(item.filepath);
                var newImg = musicDir + "\\images\\" + Path.GetFileName(oldImg);
                // Creating the images folder also creates musicDir, because CreateDirectory
                // creates every missing parent. The folder therefore exists before the conversion
                // writes into it.
                System.IO.Directory.CreateDirectory(musicDir + "\\images\\");

                //DB登録
                var row = new DB.Sqlite.Library.VideoInfos();
                // The row starts with the video's thumbnail path and switches to the copied image
                // only after a successful copy.
                row = SetLibraryVideoInfos(item, filePath);

                //変換
                ffm.Convert(item.filepath, filePath, opt, true);

                //サムネイルもコピー
                if (File.Exists(oldImg))
                {
                    try
                    {
                        File.Copy(oldImg, newImg, true);
                        row.thumbnail = newImg;　//サムネイルが作られて居たら位新しいパスをセット
                    }
                    catch (Exception e)
                    {
                        // A failed copy leaves the row on the video's own thumbnail.
                        ErrorLogs.Write(e, "Video.ConvertToMusicLibrary:サムネイルのコピーに失敗しました");
                    }
                }

                //ライブラリ登録
                DB.Sqlite.Library library = new DB.Sqlite.Library();
                // The music entry is added only after the conversion and the thumbnail copy. Any
                // exception before this point skips the database write and shows an error.
                library.AddMusic(row);

                //音楽ライブリラの数を変更する
                ResetMusicLibraryCount();

                mainWindow.LibraryPage.MusicPage.ResetMusicLibrary();  //ライブラリページ内にある音楽ライブラリも変更するため
                mainWindow.VideoPage.MusicLibraryPage.ResetMusicLibrary();  //動画ページ内にある音楽ライブラリも変更するため
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "Video.ConvertToMusicLibrary:変換して音楽ライブラリに追加に失敗しました");
                ErrorMessage.Show("変換して音楽ライブラリに追加に失敗しました");
            }
        }

        /// <summary>
        /// 音楽ライブラリに登録する情報をセットする
        /// </summary>
        private DB.Sqlite.Library.VideoInfos SetLibraryVideoInfos(VideoLibraryItem item, string filepath)
        {
            // Categories stay null, so the new music entry has no category. filepath is the
            // converted file; the other fields come from the video item.
            var row = new DB.Sqlite.Library.VideoInfos();
            row.videoUrl = item.videoUrl;
            row.extractor = item.extractor;
            row.vid = item.vid;
            row.title = item.title;
            row.description = item.description;
            row.categories = null;
            row.tags = item.tags;
            row.thumbnail = item.thumbnail;
            row.filesize = item.filesize;
            row.duration = item.duration;
            row.filepath = filepath;

            return row;
        }

        /// <summary>
        /// お知らせ情報を生成
        /// </summary>
        private NotificationItem SetAnyNotification(string title, string msg, string actiontype, string actvalue)
        {
            // The notification's title is fixed, and the notification is stored as already read
            // and not important.
            var notification = new NotificationItem();

            notification.title = "動画";
            notification.imgtype = "video";
            notification.msg = msg;
            notification.acttype = actiontype;//こぴー
            notification.actvalue = actvalue;//パス
            notification.isRead = true;
            notification.isImportant = false;

            return notification;
        }


        /// <summary>
        /// お知らせを送信する
        /// </summary>
        private void SendAnyNotification(string title, string msg, string actiontype, string actvalue, string toastMsg)
        {
            // The notification is stored first, then a toast is sent. Action arguments are added
            // only when actvalue is non-empty, so the error notice from the context menu, which
            // passes "", produces a toast with no action.
            var notification = SetAnyNotification(title, msg, actiontype, actvalue);

            //お知らせ登録
            Notification notificationDb = new Notification();
            notificationDb.Add(notification);

            //トースト送信処理
            Dictionary<string, string> args = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(actvalue))
            {
                args.Add("action", actiontype);
                args.Add("actvalue", actvalue);
            }

            Common.Toast toast = new Common.Toast(this.mainWindow);
            toast.Send(toastMsg,title, args);
        }

        /// <summary>
        /// Imports the chosen files one at a time behind a progress dialog. Closing the dialog sets
        /// the cancel flag, which is checked before each file, so the file in progress still
        /// finishes. The whole library is reloaded after each import so the new video appears at
        /// once. The final pd.Close also raises Closed and sets the flag, which is reset at the
        /// next start.
        /// </summary>
        private async void ShowImportFilesDialog()
        {
            var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog("動画ファイル選択");

            dialog.RestoreDirectory = true;
            dialog.Multiselect = true;
            dialog.Filters.Add(new Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogFilter("動画ファイル", "*.mp4;*.avi;*.m4v;*.mkv;*.flv;*.wmv;*.mpeg;*.ts"));
            if (dialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                // Nothing happens when the dialog is cancelled or returns no files.
                if (dialog.FileNames.Count() > 0)
                {
                    this.isImportFilesCanceled = false;
                    DogaRec.UI.Pages.Others.ProgressDialog pd = new Others.ProgressDialog();
                    pd.Closed += new EventHandler((s, e) => {
                        this.isImportFilesCanceled = true;  //キャンセルされた場合
                    });
                    pd.TitleTextBlock.Text = "ファイルインポート";
                    int cntall = dialog.FileNames.Count();
                    pd.ProgressBar.Maximum = cntall;
                    pd.Show();
                    int cnt = 1;
                    foreach (string filename in dialog.FileNames)
                    {
                        //キャンセルが押されていたら抜ける
                        if (isImportFilesCanceled)
                        {
                            break;
                        }

                        // The text reads, for example, "[2/5] clip" followed by the import label,
                        // and the bar is set to the same count.
                        pd.ProgressText.Text = "[" + cnt.ToString() + "/" + cntall.ToString() + "] " + Path.GetFileNameWithoutExtension(filename) + "をインポート";
                        pd.ProgressBar.Value = cnt;
                        await ImportFileAsync(filename);
                        ResetVideoLibrary();
                        cnt++;
                    }
                    pd.Close();
                    // The completion notice is sent even after a cancel.
                    SendAnyNotification("動画", "インポートが終了しました", "page", "library.VIDEO", "インポートが終了しました");
                }
            }
        }

        /// <summary>
        /// Follows the same flow as file import, but first searches the chosen folders recursively
        /// for video files. Any exception, including one from the search, closes the dialog, is
        /// logged and shows an error.
        /// </summary>
        private async void ShowImportDirectoryDialog()
        {
            var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog("ディレクトリを選択");

            dialog.IsFolderPicker = true;
            dialog.RestoreDirectory = true;
            dialog.Multiselect = true;

            if (dialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                if (dialog.FileNames.Count() > 0)
                {
                    DogaRec.UI.Pages.Others.ProgressDialog pd = null;
                    try
                    {
                        this.isImportDirectoryCanceled = false;
                        pd = new Others.ProgressDialog();
                        pd.Closed += new EventHandler((s, e) => {
                            this.isImportDirectoryCanceled = true;  //キャンセルされた場合
                        });
                        pd.TitleTextBlock.Text = "ファイルインポート";
                        pd.ProgressText.Text = "動画ファイルを検索中";
                        pd.Show();

                        List<string> filenames = new List<string>();
                        foreach (string dir in dialog.FileNames)
                        {
                            // The extension match ignores case, as the file picker does: ".MP4" is kept.
                            var fls = System.IO.Directory.EnumerateFiles(dir, "*.*", SearchOption.AllDirectories)
                                .Where(s => s.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".avi", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".m4v", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".mkv", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".flv", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".wmv", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".mpeg", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".ts", StringComparison.OrdinalIgnoreCase));
                            // Files from all chosen folders are collected before the import loop,
                            // so the total for the progress bar is known.
                            filenames.AddRange(fls);
                        }

                        int cntall = filenames.Count;
                        pd.ProgressBar.Maximum = cntall;

                        int cnt = 1;
                        foreach (string filename in filenames)
                        {
                            //キャンセルが押されていたら抜ける
                            if (isImportDirectoryCanceled)
                            {
                                break;
                            }

                            pd.ProgressText.Text = "[" + cnt.ToString() + "/" + cntall.ToString() + "] " + Path.GetFileNameWithoutExtension(filename) + "をインポート";
                            pd.ProgressBar.Value = cnt;
                            await ImportFileAsync(filename);
                            ResetVideoLibrary();
                            cnt++;
                        }
                        pd.Close();
                        SendAnyNotification("動画", "インポートが終了しました", "page", "library.VIDEO", "インポートが終了しました");

                    }
                    catch (Exception e)
                    {
                        pd?.Close();
                        ErrorLogs.Write(e, "Library.Video.ShowImportDirectoryDialog");
                        ErrorMessage.Show("インポートに失敗しました");
                    }
                }
            }
        }
        /// <summary>
        /// 非同期でファイルをインポート
        /// </summary>
        private async Task ImportFileAsync(string filePath)
        {

            // ImportFile runs on a thread-pool thread. It uses only its own library and ffmpeg
            // objects and no page controls.
            await Task.Run(() =>
            {
                ImportFile(filePath);

            });
        }
        /// <summary>
        /// ファイルをインポートする
        /// </summary>
        private void ImportFile(string filePath)
        {
            // Builds the thumbnails and registers the file as a new uncategorized video.
            DB.Sqlite.Library library = new DB.Sqlite.Library();
            FfmpegController ffm = new FfmpegController();

            // The top thumbnail is taken at second 3 when the video lasts at least 3 seconds,
            // otherwise at second 0. For example, 00:00:02 gives "0" and 00:05:00 gives "3". A
            // duration that cannot be read or parsed also gives "0".
            var sec = "0";
            //動画の長さを取得
            try
            {
                var duration = TimeSpan.Parse(ffm.GetVideoInfo(filePath,false,"").duration);
                if (duration >= new TimeSpan(0, 0, 3))
                {
                    sec = "3";　//3秒を１枚目にする
                }
            }
            catch
            {
                sec = "0";
            }

            // A thumbnail failure is logged and the import still continues.
            try
            {
                //トップに240x136のサムネイル
                ffm.MakeTopThumbnail(Path.GetFullPath(filePath), "240", "136", sec);

                //サムネイル作成
                ffm.MakeThumbnail(Path.GetFullPath(filePath), "240", "136", 10); //拡張子を除いてサムネイルを作るため
            }
            catch(Exception ex)
            {
                ErrorLogs.Write(ex,"DogaRec.UI.Pages.Library.Video.ImportFile",null);
            }

            //タイトル取得
            string title = "";
            // The title comes from the file's metadata through TagLib. It falls back to the file
            // name without extension when the metadata title is empty or the file cannot be read.
            try
            {
                var tagFile = TagLib.File.Create(filePath);
                title = tagFile.Tag.Title;
                if (string.IsNullOrEmpty(title))
                {
                    title = Path.GetFileNameWithoutExtension(filePath);
                }
            }
            catch (Exception e)
            {
                title = Path.GetFileNameWithoutExtension(filePath);
            }

            //ライブラリに登録
            var row = new DB.Sqlite.Library.VideoInfos();
            row.title = title;
            row.description = "";
            // "0" is the uncategorized category id used across this page.
            row.categories = new string[] { "0" };
            row.filepath = filePath;

            library.AddVideo(row);
        }

        /// <summary>
        /// カテゴリ選択メニューをクリックした時の処理
        /// </summary>
        private void CategorySelectMenu_Clicked(object sender, RoutedEventArgs e)
        {
            // Choosing the uncategorized entry does nothing. For any other category, the button
            // the menu was opened from is read from PlacementTarget, its Tag row gives the item,
            // and the category changes only when it differs.
            var mi = (MenuItem)sender;
            var item = (CategoryInfo)mi.Tag;
            

            if (item.id != "0")
            {
                var b = (Button)((ContextMenu)mi.Parent).PlacementTarget;
                var row = b.Tag as DataRowView;
                var vlitem = SetVideoLibraryItemFromDataRowView(row);
                if(vlitem.categories != item.id)
                {
                    ChangeVideoCategory(vlitem.id, item.id);
                }
            }
        }
        /// <summary>
        /// ビデオ アイテム マウス左クリック
        /// ダブルクリック判定のタイマーを開始
        /// </summary>
        private void VideoItem_MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            // Each press starts a one-second timer. If release, enter or leave does not stop it
            // first, it opens the item's context menu at the item, which gives a long press.
            var row = ((StackPanel)sender).Tag as DataRowView;

            mouseLeftDownTimer = new DispatcherTimer();
            mouseLeftDownTimer.Interval = TimeSpan.FromSeconds(1);
            mouseLeftDownTimer.Tick += new EventHandler((object s, EventArgs args) => {
                mouseLeftDownTimer.Stop();

                //コンテクストメニューを開く
                var sp = sender as StackPanel;
                sp.ContextMenu.PlacementTarget = sender as StackPanel;
                sp.ContextMenu.IsOpen = true;

            });
            mouseLeftDownTimer.Start();

            //マウスの左ダブルクリックか判定
            if (e.ClickCount >= 2)
            {
                // ClickCount is 2 on the second press of a double click. The flag makes the
                // following release skip playback, so a double click plays the item once, on its
                // first release.
                this.isItemDoubleClick = true;
                return;
            }
            else
            {
                this.isItemDoubleClick = false;
                return;
            }
        }

        /// <summary>
        /// アイテム マウス左クリックアップ
        /// </summary>
        private void VideoItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.mouseLeftDownTimer != null)
                {
                    this.mouseLeftDownTimer.Stop();  //１秒以内なら長押しではないのでストップ
                }

                //ダブルクリックならリターン
                if (this.isItemDoubleClick)
                {
                    return;
                }

                // If the player path in settings names an existing file, the video path is passed
                // to it in quotes as a new process. Otherwise the app's own player gets the whole
                // current view and the row's index in it, so playback follows the order and filter
                // on screen.
                var s = sender as StackPanel;
                var row = s.Tag as DataRowView;
                if (!string.IsNullOrEmpty(Settings.Default.SavePlayaerDirectory) && File.Exists(Settings.Default.SavePlayaerDirectory))
                {
                    //Windows向け・外部プレイヤーから再生する:
                    var psi = new System.Diagnostics.ProcessStartInfo();
                    psi.FileName = Settings.Default.SavePlayaerDirectory;
                    psi.Arguments = "\"" + row["filepath"].ToString() + "\"";
                    System.Diagnostics.Process.Start(psi);
                }
                else
                {
                    //動画プレイヤーのプレイリストを再生する
                    var index = ((System.Collections.IList)this.libraryDataView).IndexOf(row);
                    // Only this branch records the play in the database. The row is marked as
                    // played in both branches.
                    mainWindow.VideoPlayer.PlayList(this.libraryDataView, index);

                    //データベースの再生状況を変更
                    SetIsPlay(row["id"].ToString(), 1, "VIDEO");
                }


                //今押したファイルの再生状況を変更する
                row["isPlay"] = 1;

                //コンテクストメニューを閉じる
                s.ContextMenu.IsOpen = false;
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.UI.Pages.Library.Video.VideoItem_MouseLeftButtonUp", null);
            }

        }
        /// <summary>
        /// 動画アイテムにマウスカーソルがホバーしたとき
        /// </summary>
        private void VideoItem_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.mouseLeftDownTimer != null)
            {
                this.mouseLeftDownTimer.Stop();  //ワンクリックで離していても、カーソルをそのまま外にしていたら、ホバー中はタイマーのままなのでキャンセル
            }

            // Entering an item starts its hover animation, which stops any animation still running
            // for another item.
            var row = ((StackPanel)sender).Tag as DataRowView;
            VideoThumbnailAnimation(row);
        }
        /// <summary>
        /// 動画アイテムからマウスカーソルが離れたとき
        /// </summary>
        private void VideoItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.mouseLeftDownTimer != null)
            {
                this.mouseLeftDownTimer.Stop();  //マウスを離せたら長押し判定無しとする
            }
            // Leaving an item puts it back on its main thumbnail.
            var row = ((StackPanel)sender).Tag as DataRowView;
            StopVideoThumbnailAnimation(row);
        }

        /// <summary>
        /// 音楽ライブラリへ切り替えボタン
        /// </summary>
        private void MusicLiblaryButton_Click(object sender, RoutedEventArgs e)
        {
            // The page is shown inside either the video page or the library page. Whichever one is
            // in the main frame switches to its music sub-page.
            if (mainWindow.MainContentFrame.Content == mainWindow.VideoPage)
            {
                mainWindow.VideoPage.NavigateSubPage("librarymusic");
            }
            else
            {
                mainWindow.LibraryPage.NavigateSubPage("librarymusic");
            }
        }

        private void VideoLiblaryButton_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the full library and clears the category and tag selection.
            ResetVideoLibrary();
        }

        /// <summary>
        /// キーワード検索
        /// </summary>
        private void KeywordSearchButton_Click(object sender, RoutedEventArgs e)
        {
            // Empty text reloads the full library instead of searching.
            if (!string.IsNullOrEmpty(KeywordTextBox.Text))
            {
                SearchByKeyword(KeywordTextBox.Text);
            }
            else
            {
                ResetVideoLibrary();
            }
        }

        private void KeywordTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return does the same as the search button.
            if (e.Key == Key.Return)
            {
                if (!string.IsNullOrEmpty(KeywordTextBox.Text))
                {
                    SearchByKeyword(KeywordTextBox.Text);
                }
                else
                {
                    ResetVideoLibrary();
                }
            }
        }

        private void KeywordTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each non-empty edit searches at once. Clearing the box keeps the last result until
            // Return or the button is pressed.
            if (!string.IsNullOrEmpty(KeywordTextBox.Text))
            {
                SearchByKeyword(KeywordTextBox.Text);
            }
        }

        /// <summary>
        /// カテゴリを押した時
        /// </summary>
        private void CategoryButton_Click(object sender, RoutedEventArgs e)
        {
            // Order matters. SearchByCategory loads the rows and tags for the id,
            // SetCategorySelected then stores it in selectedCategoryId and updates the breadcrumb,
            // and ResetTagSelected clears the selected tags.
            CategoryInfo item = ((ToggleButton)sender).Tag as CategoryInfo;

            if (item != null)
            {
                SearchByCategory(item.id);
                SetCategorySelected(item);
                ResetTagSelected();
            }
        }

        /// <summary>
        /// タグを押した時
        /// </summary>
        private void TagButton_Click(object sender, RoutedEventArgs e)
        {
            // The tag state and breadcrumb are updated first. The search runs only when
            // selectedCategoryId is non-empty.
            TagInfo item = ((ToggleButton)sender).Tag as TagInfo;

            if (item != null)
            {
                SetTagSelected(item);

                if (this.selectedCategoryId.Length > 0)
                {
                    SearchByTag();
                }
            }
        }

        /// <summary>
        /// ソートボタンを押した時
        /// </summary>
        private void SortButton_Click(object sender, RoutedEventArgs e)
        {
            // A normal click opens the sort menu placed at the button.
            ContextMenu cm = this.SortButton.ContextMenu;
            cm.PlacementTarget = sender as Button;
            cm.IsOpen = true;
        }
        /// <summary>
        /// インポートボタンを押した時
        /// </summary>
        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            // A normal click opens the import menu placed at the button.
            ContextMenu cm = this.ImportButton.ContextMenu;
            cm.PlacementTarget = sender as Button;
            cm.IsOpen = true;
        }

        /// <summary>
        /// ファイルを選択ボタンクリック
        /// </summary>
        private void ImportFilesButton_Click(object sender, RoutedEventArgs e)
        {
            // ShowImportFilesDialog is async void, so this handler returns while the import is
            // still running.
            this.ShowImportFilesDialog();
        }

        /// <summary>
        /// フォルダから選択ボタンクリック
        /// </summary>
        private void ImportDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowImportDirectoryDialog();
        }

        /// <summary>
        /// カテゴリ選択メニューにマウスカーソルが乗ったとき
        /// </summary>
        private void CategorySelectMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering over a category selector button opens its menu placed at that button, which
            // is the PlacementTarget that CategorySelectMenu_Clicked reads.
            Button b = sender as Button;
            ContextMenu cm = b.ContextMenu;
            cm.PlacementTarget = b;
            cm.IsOpen = true;
        }

        /// <summary>
        /// タイトルでソート
        /// </summary>
        private void MenuSortTargetName_Click(object sender, RoutedEventArgs e)
        {
            // The name and date items are set to exclude each other before the list is sorted
            // again; the order handlers below do the same for ascending and descending.
            this.MenuSortTargetName.IsChecked = true;
            this.MenuSortTargetDate.IsChecked = false;

            SortVideoLivrary();
        }

        /// <summary>
        /// 日付でソート
        /// </summary>
        private void MenuSortTargetDate_Click(object sender, RoutedEventArgs e)
        {
            this.MenuSortTargetName.IsChecked = false;
            this.MenuSortTargetDate.IsChecked = true;

            SortVideoLivrary();
        }

        /// <summary>
        /// 昇順でソート
        /// </summary>
        private void MenuSortOrderAsc_Click(object sender, RoutedEventArgs e)
        {
            this.MenuSortOrderAsc.IsChecked = true;
            this.MenuSortOrderDesc.IsChecked = false;

            SortVideoLivrary();
        }

        /// <summary>
        /// 降順でソート
        /// </summary>
        private void MenuSortOrderDesc_Click(object sender, RoutedEventArgs e)
        {
            this.MenuSortOrderAsc.IsChecked = false;
            this.MenuSortOrderDesc.IsChecked = true;

            SortVideoLivrary();
        }

        /// <summary>
        /// すべてのタグを見る・10個に制限するボタン
        /// </summary>
        private void TagsAllShowButton_Click(object sender, RoutedEventArgs e)
        {
            // Flipping the property runs its setter, which relabels the button and reloads the
            // tags.
            if (this.isTagsAllshow)
            {
                this.isTagsAllshow = false;
            }
            else
            {
                this.isTagsAllshow = true;
            }
        }

        /// <summary>
        /// 編集モードボタン
        /// </summary>
        private void EditModeButton_Click(object sender, RoutedEventArgs e)
        {
            // Flipping the property runs its setter, which switches the EditModeVisibility
            // resource and the button colors.
            if (!this.isEditMod)
            {
                this.isEditMod = true;
            }
            else
            {
                this.isEditMod = false;
            }
        }
        /// <summary>
        /// メディアの情報を編集 > 削除
        /// </summary>
        private void EditModeDeleteMediaButton_Click(object sender, RoutedEventArgs e)
        {
            // Edit-mode buttons carry their row in Tag.
            var row = ((Button)sender).Tag as DataRowView;
            var item = SetVideoLibraryItemFromDataRowView(row);
            DeleteVideo(item);
        }
        /// <summary>
        /// メディアの情報を編集 > 開く
        /// </summary>
        private void EditModeMediaInfoEditButton_Click(object sender, RoutedEventArgs e)
        {
            var row = ((Button)sender).Tag as DataRowView;
            var item = SetVideoLibraryItemFromDataRowView(row);
            ShowEditMediaInfoPopup(item);
        }
        /// <summary>
        /// メディアの情報・編集を閉じる
        /// </summary>
        private void EditMediaInfoLayerCloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.EditMediaInfoLayer.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// メディアの情報・編集をキャンセルをクリック
        /// </summary>
        private void EditMediaInfoCancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.EditMediaInfoLayer.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// メディアの情報・OKをクリック
        /// </summary>
        private void EditMediaInfoOKButton_Click(object sender, RoutedEventArgs e)
        {
            // ShowEditMediaInfoPopup put the item into this button's Tag.
            var item = (VideoLibraryItem)((Button)sender).Tag;
            EditMediaInfoExecute(item);
        }

        /// <summary>
        /// カテゴリタブに切り替える
        /// </summary>
        private void EditMediaInfoCategoryTabButton_Click(object sender, RoutedEventArgs e)
        {
            // Exactly one of the three panels is visible at a time.
            this.EditMediaInfoCategoryPanel.Visibility = Visibility.Visible;
            this.EditMediaInfoTagPanel.Visibility = Visibility.Collapsed;
            this.EditMediaInfoDetailPanel.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// タグタブに切り替える
        /// </summary>
        private void EditMediaInfoTagTabButton_Click(object sender, RoutedEventArgs e)
        {
            this.EditMediaInfoCategoryPanel.Visibility = Visibility.Collapsed;
            this.EditMediaInfoTagPanel.Visibility = Visibility.Visible;
            this.EditMediaInfoDetailPanel.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// 詳細タブに切り替える
        /// </summary>
        private void EditMediaInfoDetailTabButton_Click(object sender, RoutedEventArgs e)
        {
            this.EditMediaInfoCategoryPanel.Visibility = Visibility.Collapsed;
            this.EditMediaInfoTagPanel.Visibility = Visibility.Collapsed;
            this.EditMediaInfoDetailPanel.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// カテゴリメニューから
        /// カテゴリ編集ページに飛ばす
        /// </summary>
        private void EditVideoCategoryHyperlink_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage(PageName.Library, LibraryPageName.CategoryEdit);
        }


        /// <summary>
        /// コンテクストメニュー「形式を指定して保存」
        /// </summary>
        private void MenuItem_Copy_Click(object sender, RoutedEventArgs e)
        {
            // Each context menu action gets its item through GetVideoItemFromContextMenuItem and
            // does nothing when that returns null.
            VideoLibraryItem videoItem = GetVideoItemFromContextMenuItem(sender as MenuItem);

            if(videoItem != null)
            {
                this.ConvertSave(videoItem);
            }
        }

        /// <summary>
        /// コンテクストメニュー「MP3に変換して音楽ライブラリに追加」
        /// </summary>
        private void MenuItem_ConvMusic_Click(object sender, RoutedEventArgs e)
        {
            VideoLibraryItem videoItem = GetVideoItemFromContextMenuItem(sender as MenuItem);

            if (videoItem != null)
            {
                this.ConvertToMusicLibrary(videoItem);
            }
        }

        /// <summary>
        /// コンテクストメニュー「iTunesに追加」
        /// </summary>
        private void MenuItem_AddiTunes_Click(object sender, RoutedEventArgs e)
        {
            VideoLibraryItem videoItem = GetVideoItemFromContextMenuItem(sender as MenuItem);

            if (videoItem != null)
            {
                try
                {
                    // Any exception from AddFile is reported only as a notification and toast. A
                    // successful add sends nothing.
                    DogaRec.Common.iTunes.AddFile(videoItem.filepath);
                }
                catch
                {
                    //エラー通知
                    SendAnyNotification(videoItem.title, "「" + videoItem.title + "」のiTunes登録に失敗しました。", "error", "", "動画のiTunes登録に失敗");
                }
            }
        }

        /// <summary>
        /// コンテクストメニュー「動画情報を編集する」
        /// </summary>
        private void MenuItem_Edit_Click(object sender, RoutedEventArgs e)
        {
            VideoLibraryItem videoItem = GetVideoItemFromContextMenuItem(sender as MenuItem);

            if (videoItem != null)
            {
                this.ShowEditMediaInfoPopup(videoItem);
            }
        }

        /// <summary>
        /// コンテクストメニュー「ライブラリから削除」
        /// </summary>
        private void MenuItem_Delete_Click(object sender, RoutedEventArgs e)
        {
            VideoLibraryItem videoItem = GetVideoItemFromContextMenuItem(sender as MenuItem);

            if (videoItem != null)
            {
                this.DeleteVideo(videoItem);
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // On load, focus goes to the scroll viewer, and the page path, here "Library/Video"
            // built from the type name, is sent with a value from the main window.
            PageScrollViewer.Focus();

            //WebAnalytics
            WebAnalytics.Send("Library/" + this.GetType().Name, this.mainWindow.physicalAddress);
        }
    }
}
