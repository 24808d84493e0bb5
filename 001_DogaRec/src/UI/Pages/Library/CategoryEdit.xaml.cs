/*
 * Lists the categories of one media type (video, music or radio) and lets the user add, rename and
 * delete them in the library database. Two fields hold the current type as a string and an int.
 * Tab handlers set both, then call ResetCategoryListView, which rebuilds the list: an add row
 * first, then one row per stored category. Each submit handler reads its EditCategoryInfo from the
 * button's Tag, writes to the database, hides its panel, reloads that row's media type and asks
 * the main window's library page to refresh its categories. Open and cancel handlers only toggle
 * panels found by walking up Parent from the clicked button.
 */
using DogaRec.Common;
using DogaRec.DB.Sqlite;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace DogaRec.UI.Pages.Library
{
    public partial class CategoryEdit : Page
    {
        /// <summary>
        /// Read once, when the page is constructed; the as cast gives null when the current main
        /// window is not a MainWindow.
        /// </summary>
        private MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

        /// <summary>
        /// Each reload assigns a new instance, so the CollectionChanged handler attached in the
        /// constructor stays on the first instance only.
        /// </summary>
        public CategoryCollection categoryList { get; private set; }

        /// <summary>
        /// This string and the int below must agree as a pair: VIDEO/1, MUSIC/2 or RADIO/3, as the
        /// tab handlers set them.
        /// </summary>
        private string categoriListMediaType;
        private int categoriListMediaTypeInt;
        
        public CategoryEdit()
        {
            this.categoryList = new CategoryCollection();

            InitializeComponent();
            
            this.categoryList.CollectionChanged += this.categoryList_CollectionChanged;

            // Bound before the first load, so the view has a context even when that load throws.
            CategoryListView.DataContext = this.categoryList;
            categoriListMediaType = "VIDEO";
            categoriListMediaTypeInt = 1;

            // A failed first load is logged. The page then shows the empty collection set
            // above, without the add row.
            try
            {
                ResetCategoryListView();
            }
            catch (System.Exception ex)
            {
                ErrorLogs.Write(ex, "Library.CategoryEdit.CategoryEdit");
            }
        }

        public void ResetCategoryListView()
        {
            SetCategoryListView(categoriListMediaType, categoriListMediaTypeInt);
        }
        /// <summary>
        /// Builds a fresh collection from GetAllCategory. For example, two stored categories give
        /// three rows: the add row at index 0, then one row per category.
        /// </summary>
        private void SetCategoryListView(string mediatype, int mediatypeint)
        {
            DB.Sqlite.Library libDb = new DB.Sqlite.Library();
            DataView dataView = libDb.GetAllCategory(mediatype, mediatypeint);
            // A new collection rather than Clear, so the rebinding at the end swaps the whole
            // source.
            this.categoryList = new CategoryCollection();

            //「カテゴリを追加」のための行
            EditCategoryInfo categoryEditInfoAdd = new EditCategoryInfo();
            categoryEditInfoAdd.mediatype = mediatype;
            categoryEditInfoAdd.mediatypeint = mediatypeint;
            // The add row shows only the add controls; category rows set the two visibilities the
            // other way round.
            categoryEditInfoAdd.AddVisibility = Visibility.Visible;
            categoryEditInfoAdd.ListVisibility = Visibility.Collapsed;
            this.categoryList.Add(categoryEditInfoAdd);

            //登録済みのカテゴリ表示
            foreach (DataRowView dataRowView in dataView)
            {
                EditCategoryInfo categoryEditInfo = new EditCategoryInfo();
                categoryEditInfo.name = dataRowView["name"].ToString();
                categoryEditInfo.id = dataRowView["id"].ToString();
                categoryEditInfo.mediatype = mediatype;
                categoryEditInfo.mediatypeint = mediatypeint;
                categoryEditInfo.cnt = dataRowView["cnt"].ToString();
                // Example: name "Drama" with cnt "3" gives "Drama（3）", using full-width
                // parentheses.
                categoryEditInfo.nameWithCnt = dataRowView["name"]?.ToString() + "（" + dataRowView["cnt"]?.ToString() + "）";
                categoryEditInfo.ListVisibility = Visibility.Visible;
                categoryEditInfo.AddVisibility = Visibility.Collapsed;
                this.categoryList.Add(categoryEditInfo);
            }
            // Needed because categoryList now refers to a new object, while the old DataContext
            // still points at the previous collection.
            CategoryListView.DataContext = categoryList;
        }

        /// <summary>
        /// Clears both toggles, then checks the one for the given type; any unknown type falls back
        /// to the video tab.
        /// </summary>
        private void ResetToggleTabButton(string type)
        {
            VideoTabButton.IsChecked = false;
            MusicTabButton.IsChecked = false;
            switch (type)
            {
                case "video":
                    VideoTabButton.IsChecked = true;
                    break;
                case "music":
                    MusicTabButton.IsChecked = true;
                    break;
                // The radio tab has no button here, so neither stays checked.
                case "radio":
                    break;
                default:
                    VideoTabButton.IsChecked = true;
                    break;
            }

        }

        private void categoryList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

        }

        private void VideoTabButton_Click(object sender, RoutedEventArgs e)
        {
            ResetToggleTabButton("video");
            categoriListMediaType = "VIDEO";
            categoriListMediaTypeInt = 1;
            ResetCategoryListView();
        }

        private void MusicTabButton_Click(object sender, RoutedEventArgs e)
        {
            ResetToggleTabButton("music");
            categoriListMediaType = "MUSIC";
            categoriListMediaTypeInt = 2;
            ResetCategoryListView();
        }

        private void RadioTabButton_Click(object sender, RoutedEventArgs e)
        {
            ResetToggleTabButton("radio");
            categoriListMediaType = "RADIO";
            categoriListMediaTypeInt = 3;
            ResetCategoryListView();
        }

        private void CategoryTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void AddNewButton_Click(object sender, RoutedEventArgs e)
        {
            // The add button sits directly in a Grid, and the input panel is looked up by name
            // from that grid.
            Grid parentGrid = ((Button)sender).Parent as Grid;
            ((StackPanel)parentGrid.FindName("AddNewinput")).Visibility = Visibility.Visible;
        }

        private void AddNewSubmitButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            StackPanel parent = (StackPanel)button.Parent;
            TextBox addNewTextbox = (TextBox)parent.FindName("AddNewTextbox");
            // Tag carries the add row's EditCategoryInfo, which holds the media type the new
            // category belongs to.
            EditCategoryInfo editCategoryInfoAdd = (EditCategoryInfo)button.Tag;


            DB.Sqlite.Library libDb = new DB.Sqlite.Library();
            // The text box content is passed as typed.
            libDb.AddCategory(addNewTextbox.Text, editCategoryInfoAdd.mediatypeint);

            parent.Visibility = Visibility.Collapsed;
            // Taking the type from the row keeps the reload on the tab the row belongs to.
            categoriListMediaType = editCategoryInfoAdd.mediatype;
            categoriListMediaTypeInt = editCategoryInfoAdd.mediatypeint;

            ResetCategoryListView();

            // MyPageのカテゴリ設定文言を更新させる
            mainWindow.LibraryPage.ResetCategory();
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            // Three levels up (StackPanel, StackPanel, Grid) must match the template's nesting; if
            // the XAML changes, as yields null and the FindName call throws.
            StackPanel parentPanel = ((Button)sender).Parent as StackPanel;
            StackPanel parent = parentPanel.Parent as StackPanel;
            Grid categoryInfoArea = parent.Parent as Grid;
            ((StackPanel)categoryInfoArea.FindName("EditPanel")).Visibility = Visibility.Visible;

        }

        private void EditSubmitButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            StackPanel parent = (StackPanel)button.Parent;
            EditCategoryInfo editCategoryInfo = (EditCategoryInfo)button.Tag;
            TextBox editTextbox = (TextBox)parent.FindName("EditTextbox");

            DB.Sqlite.Library libDb = new DB.Sqlite.Library();
            // Updates by id; only the name is changed.
            libDb.UpdateCategory(editCategoryInfo.id, editTextbox.Text);

            parent.Visibility = Visibility.Collapsed;
            categoriListMediaType = editCategoryInfo.mediatype;
            categoriListMediaTypeInt = editCategoryInfo.mediatypeint;

            ResetCategoryListView();

            // MyPageのカテゴリ設定文言を更新させる
            mainWindow.LibraryPage.ResetCategory();
        }

        private void EditCancelButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            StackPanel parent = (StackPanel)button.Parent;
            parent.Visibility = Visibility.Collapsed;
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The delete button's chain differs from the edit button's (Grid, then StackPanel,
            // then Grid), so each handler walks its own path.
            Grid parentGrid = ((Button)sender).Parent as Grid;
            StackPanel parent = parentGrid.Parent as StackPanel;
            Grid categoryInfoArea = parent.Parent as Grid;
            ((StackPanel)categoryInfoArea.FindName("DeletePanel")).Visibility = Visibility.Visible;
        }

        private void DeleteSubmitButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            StackPanel parent = (StackPanel)button.Parent;
            EditCategoryInfo editCategoryInfo = (EditCategoryInfo)button.Tag;
            // One Library instance serves the search, the media updates and the delete.
            DB.Sqlite.Library libDb = new DB.Sqlite.Library();


            //カテゴリーに属するコンテンツを「未分類」へ戻す
            DataView dataView = libDb.SearchMediaByCategoryId(editCategoryInfo.mediatype, editCategoryInfo.id);
            // Media rows are moved first and the category is deleted last, so no media row is left
            // pointing at the removed id.
            foreach (DataRowView dataRowView in dataView)
            {
                libDb.UpdateMediaCategory(dataRowView["id"].ToString(), "0", editCategoryInfo.mediatype);
            }
            //その後カテゴリーを削除
            libDb.DelCategory(editCategoryInfo.id);

            parent.Visibility = Visibility.Collapsed;
            categoriListMediaType = editCategoryInfo.mediatype;
            categoriListMediaTypeInt = editCategoryInfo.mediatypeint;

            ResetCategoryListView();

            // MyPageのカテゴリ設定文言を更新させる
            mainWindow.LibraryPage.ResetCategory();
        }

        private void DeleteCancelButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            StackPanel parent = (StackPanel)button.Parent;
            parent.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Focuses the list, then reports a page view named from the runtime type, e.g.
        /// "Library/CategoryEdit", along with mainWindow.physicalAddress.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            CategoryListView.Focus();
            WebAnalytics.Send("Library/" + this.GetType().Name, mainWindow.physicalAddress);
        }
    }

    //カテゴリの編集用
    public class EditCategoryInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// These plain auto-properties raise no change notification; they are all set before the
        /// row is added, so the binding reads them once.
        /// </summary>
        public string name { get; set; }
        public string id { get; set; }
        public string cnt { get; set; }
        public string mediatype { get; set; }
        public int mediatypeint { get; set; }

        /// <summary>
        /// Backing stores for the notifying properties below, declared as private auto-properties.
        /// </summary>
        private Visibility _ListVisibility { get; set; }
        private Visibility _AddVisibility { get; set; }
        private string _nameWithCnt { get; set; }

        /// <summary>
        /// ListVisibility and AddVisibility are set as a complementary pair on each row.
        /// </summary>
        public Visibility ListVisibility
        {
            get { return this._ListVisibility; }
            set { _ListVisibility = value; OnPropertyChanged("ListVisibility"); }
        }

        public Visibility AddVisibility
        {
            get { return this._AddVisibility; }
            set { _AddVisibility = value; OnPropertyChanged("AddVisibility"); }
        }

        public string nameWithCnt
        {
            get { return this._nameWithCnt; }
            set { _nameWithCnt = value; OnPropertyChanged("nameWithCnt"); }
        }
        #region INotifyPropertyChanged メンバー

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns quietly when nothing has subscribed to PropertyChanged.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged == null)
            {
                return;
            }

            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }

    /// <summary>
    /// An observable collection of category rows, registered for cross-thread collection
    /// synchronization.
    /// </summary>
    public class CategoryCollection : ObservableCollection<EditCategoryInfo>
    {
        /// <summary>
        /// Each instance has its own lock, which the constructor registers so WPF takes it when it
        /// reads the collection.
        /// </summary>
        private object _lockObject = new object();

        // コンストラクター
        public CategoryCollection()
        {
            // ★コレクションのスレッドセーフ機能を有効にする
            BindingOperations.EnableCollectionSynchronization(this,
                                                              this._lockObject);
        }
    }
}
