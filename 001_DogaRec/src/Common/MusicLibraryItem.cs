/*
 * Bindable record of one downloaded music item: plain auto-properties hold its metadata and file
 * path, while isPlay raises PropertyChanged so a bound view updates when playback state changes.
 */
using System.ComponentModel;
using DogaRec.Share;

namespace DogaRec.Common
{
	public class MusicLibraryItem : INotifyPropertyChanged
	{
		public string id { get; set; }
		public string videoUrl { get; set; }
		public string extractor { get; set; }
		public string vid { get; set; }
		public string title { get; set; }
		public string description { get; set; }
		public string categories { get; set; }
		public string[] tags { get; set; }
		public string thumbnail { get; set; }
		public long filesize { get; set; }
		public string duration { get; set; }
		public string filepath { get; set; }
		/// <summary>
		/// Backing value for isPlay; assigning it directly raises no PropertyChanged.
		/// </summary>
		public bool _isPlay { get; set; }
		public bool isPlay
		{
			get { return _isPlay; }
			set
			{
				_isPlay = value;
				OnPropertyChanged("isPlay");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Does nothing when no handler is attached; otherwise passes the property name to
		/// subscribers.
		/// </summary>
		protected virtual void OnPropertyChanged(string name)
		{
			if(PropertyChanged == null)
			{
				return;
			}

			this.PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}
}
