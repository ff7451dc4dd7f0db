#region

using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using ralneDor.vellaTorKNXConfig;

#endregion

namespace ralneDor.Translation.ViewModels
{
	/// <summary>
	/// Wraps the adapter's co array and writes the whole array back after every change, so the
	/// adapter always sees the current list.
	/// </summary>
	public class ComObjectList : ObservableCollection<co>
	{
		private readonly adapterconfig _adapter;

		public ComObjectList(adapterconfig adapter)
			: base(adapter.colist)
		{
			_adapter = adapter;
			CollectionChanged += CoCollectionChanged;
		}

		public bool IsMoreThanMax { get; private set; }

		/// <summary>
		/// Raised through the collection's own event, which bindings reach as INotifyPropertyChanged.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected override void InsertItem(int index, co item)
		{
			// 64 objects at most; an insert into a full list, at any index, is dropped and sets
			// IsMoreThanMax.
			if (Count > 63)
			{
				IsMoreThanMax = true;
				OnPropertyChanged("IsMoreThanMax");
				return;
			}

			base.InsertItem(index, item);
		}

		private void CoCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Any add, remove or move replaces the adapter's array with a fresh copy of this
			// collection.
			_adapter.colist = this.ToArray();
		}
	}
}
