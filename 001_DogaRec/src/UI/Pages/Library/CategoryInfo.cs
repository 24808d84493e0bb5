/*
 * Holds category and tag rows for binding: id, name and count as text, plus check flags. The flags
 * raise PropertyChanged, so bound buttons follow changes made after display.
 */
using System.ComponentModel;

namespace DogaRec.UI.Pages.Library
{
	/// <summary>
	/// ライブラリのカテゴリ (カテゴリボタンと編集画面のラジオボタン)。isChecked と newChecked は
	/// 表示後にも変わるので PropertyChanged を出す
	/// </summary>
	public class CategoryInfo : INotifyPropertyChanged
	{
		public string id { get; set; }
		public string name { get; set; }
		public string cnt { get; set; }
		/// <summary>
		/// Only the check flags notify. A later change to nameWithCnt or to the text fields is not
		/// shown by bindings already made.
		/// </summary>
		public string nameWithCnt { get; set; }

		private bool _isChecked;
		private bool _newChecked;

		public bool isChecked
		{
			get { return _isChecked; }
			set
			{
				// Notifies on every set, even when the value does not change.
				_isChecked = value;
				OnPropertyChanged("isChecked");
			}
		}

		public bool newChecked
		{
			get { return _newChecked; }
			set
			{
				_newChecked = value;
				OnPropertyChanged("newChecked");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}

	/// <summary>
	/// ライブラリのタグ (タグボタン)
	/// </summary>
	public class TagInfo : INotifyPropertyChanged
	{
		public string id { get; set; }
		public string name { get; set; }
		public string cnt { get; set; }

		private bool _isChecked;

		public bool isChecked
		{
			get { return _isChecked; }
			set
			{
				_isChecked = value;
				OnPropertyChanged("isChecked");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
