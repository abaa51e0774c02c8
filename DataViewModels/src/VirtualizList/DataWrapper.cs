using System.ComponentModel;

namespace DataViewModels.VirtualizList
{
    /// <summary>
    /// One slot of the virtualizing list. The slot exists as soon as its page is requested; Data
    /// stays null until the page has been fetched.
    /// </summary>
    public class DataWrapper<T> : INotifyPropertyChanged where T : class
    {
        private readonly int _index;
        private T _data;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public DataWrapper(int index)
        {
            _index = index;
        }

        public int Index
        {
            get { return _index; }
        }

        public bool IsLoading
        {
            get { return _data == null; }
        }

        public T Data
        {
            get { return _data; }
            internal set
            {
                _data = value;
                OnPropertyChanged("Data");
                OnPropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// A bound slot has a PropertyChanged subscriber; its page is then kept.
        /// </summary>
        public bool IsInUse
        {
            get { return PropertyChanged != null; }
        }
    }
}
