using RentaTix;
namespace VisioTask
{
	using System;
	using System.ComponentModel;
	using System.Threading;
	using System.IO;

	/// <summary>
	/// Links one FileInfoData to one area by guid. Only fileInfoGuid is stored; fileInfo holds the
	/// object in memory.
	/// </summary>
	public class FileLinkData : INotifyPropertyChanged
	{
        #region members

        // string fileLinkGuid
        string FileLinkGuid;
        public string fileLinkGuid
        {
            get { return FileLinkGuid; }
            set
            {
                FileLinkGuid = value;
            }
        }

        string AreaGuid;
        public string areaGuid
        {
            get { return AreaGuid; }
            set
            {
                AreaGuid = value;
            }
        }

        string FileInfoGuid;
        public string fileInfoGuid
        {
            get { return FileInfoGuid; }
            set
            {
                FileInfoGuid = value;
            }
        }

        /// <summary>
        /// "" when no FileInfoData is attached.
        /// </summary>
        public string fileName
        {
            get 
            {
                if (fileInfo == null)
                    return "";
                else
                    return fileInfo.fileName;
            }
        }

        FileInfoData FileInfo;
        public FileInfoData fileInfo
        {
            get { return FileInfo; }
            // Detaching first means a replaced FileInfoData no longer raises change events on this
            // link.
            set
            {
                if (FileInfo != null)
                {
                    // remove handler to old linkdata
                    FileInfo.PropertyChanged -= FileInfoPropertyChangedHandler;
                }

                FileInfo = value;

                // Any change on the attached FileInfoData is raised again here as a "fileInfo"
                // change.
                if (FileInfo != null)
                {
                    FileInfo.PropertyChanged += FileInfoPropertyChangedHandler;
                }

                OnPropertyChanged("fileInfo");
            }
        }

        bool InRecycle;
        public bool inRecycle
        {
            get { return InRecycle; }
            set
            {
                InRecycle = value;
            }
        }

        public bool doNotMoveFile
        {
            get;
            set;
        }

        /// <summary>
        /// True when no FileInfoData is attached or no file exists at its fileName. It checks the
        /// disk on every read.
        /// </summary>
        public bool isBroken
        {
            get
            {
                if (fileInfo == null)
                    return true;
                else
                    return !File.Exists(fileInfo.fileName);
            }
        }

        #endregion

        // contructor
        public FileLinkData()
        {
            try
            {
                // Each new link gets a fresh guid, and Load replaces it with the requested one.
                fileLinkGuid = GuidGenerator.NewGuid();
                inRecycle = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FileLinkData", true);
            }
        }

        // methods

        /// <summary>
        /// if tsi not null, save action will be performed once when tsi is terminated 
        /// </summary>
        /// <param name="tsi"></param>
        public void Save(TransactionSaveItem tsi = null)
        {
            try
            {
                if (tsi == null)
                {
                    DBQueryQueue.instance.EnqueueSaveTask(this);
                }
                else
                {
                    tsi.itemsToSave.Add(this);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FileLinkData.Save", true);
            }
        }


        public void Delete(TransactionSaveItem tsi = null)
        {
            try
            {
                CallbackSaveItem csi = new CallbackSaveItem(FileLinkDataSQLiteCoder.DeleteCallback, this);

                if (tsi == null)
                {
                    DBQueryQueue.instance.EnqueueSaveTask(csi);
                }
                else
                {
                    tsi.itemsToSave.Add(csi);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FileLinkData.Delete", true);
            }
        }

        /// <summary>
        /// Blocks the calling thread until the queue signals that loading into this object has
        /// finished.
        /// </summary>
        public void Load(string fileLinkGuid)
        {
            try
            {
                this.fileLinkGuid = fileLinkGuid;

                DBLoadQueryItem dblqi = new DBLoadQueryItem();

                // the object where the results should be copied to
                dblqi.loadObject = this;

                // connect with a signal... manualresetevent
                dblqi.endLoadEvent = new ManualResetEvent(false);

                // enqueue
                DBQueryQueue.instance.EnqueueLoadTask(dblqi);

                // wait - watch out no deadlocks should be in the querytask...
                dblqi.endLoadEvent.WaitOne();

                // Runs only after the wait, so FileManager sees the values the load filled in.
                FileManager.instance.ConnectLink(this);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FileLinkData.Load", true);
            }
        }


		private void FileInfoPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
            OnPropertyChanged("fileInfo");
		}



		// property changes
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			try
			{
				PropertyChangedEventHandler handler = PropertyChanged;
				if (handler != null)
				{
					handler(this, new PropertyChangedEventArgs(name));
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnPropertyChanged", true);
			}
		}
	}
}
