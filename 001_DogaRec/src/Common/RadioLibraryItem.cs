/*
 * Bindable record of one recorded radio programme: station, times, file path and other metadata
 * are plain auto-properties, while title, isPlay and isPlaying raise PropertyChanged so bound
 * views refresh. Clone gives a shallow copy.
 */
using System.ComponentModel;
using DogaRec.Share;

namespace DogaRec.Common
{
	public class RadioLibraryItem : INotifyPropertyChanged
	{
		public string id { get; set; }
		public string filepath { get; set; }
		public string datetimeText { get; set; }
		public System.DateTime datetime { get; set; }
		public string duration { get; set; }
		public string service { get; set; }
		public string station { get; set; }
		public string stationName { get; set; }
		public string description { get; set; }
		public string pfm { get; set; }
		public string extra { get; set; }
		public System.DateTime onairtime { get; set; }
		public string onairtimeText { get; set; }

		/// <summary>
		/// Private auto-properties backing the notifying properties; assigning them skips change
		/// notification.
		/// </summary>
		private string _title { get; set; }
		private bool _isPlay { get; set; }
		private bool _isPlaying { get; set; }

		public string title
		{
			get { return _title; }
			set
			{
				_title = value;
				OnPropertyChanged("title");
			}
		}

		public bool isPlay
		{
			get { return _isPlay; }
			set
			{
				_isPlay = value;
				OnPropertyChanged("isPlay");
			}
		}

		public bool isPlaying
		{
			get { return _isPlaying; }
			set
			{
				_isPlaying = value;
				OnPropertyChanged("isPlaying");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// No-op when nothing is subscribed; otherwise reports the property name.
		/// </summary>
		protected virtual void OnPropertyChanged(string name)
		{
			if(PropertyChanged == null)
			{
				return;
			}

			this.PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
		/// <summary>
		/// MemberwiseClone copies every field, including the PropertyChanged handler list, so the
		/// copy notifies the same subscribers as the original.
		/// </summary>
		public RadioLibraryItem Clone()
		{
			return (RadioLibraryItem)this.MemberwiseClone();
		}
	}
}
