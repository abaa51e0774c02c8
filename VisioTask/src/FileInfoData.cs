using System;
using System.ComponentModel;
using RentaTix;

namespace VisioTask
{
    /// <summary>
    /// Details of one attached file. The database finds this object's row by fileInfoGuid.
    /// </summary>
    public class FileInfoData : INotifyPropertyChanged
    {
        // string fileInfoGuid
        public string fileInfoGuid { get; set; }

        // string filePath
        string FilePath;
        public string filePath
        {
            get { return FilePath; }
            set 
            {
                FilePath = value; 
                OnPropertyChanged("filePath"); 
            }
        }

        // string FileName
        public string FileName { get; set; }

        /// <summary>
        /// Only this property raises change notification. Setting FileName directly changes the
        /// same value without any event.
        /// </summary>
        public string fileName
        {
            get { return FileName; }
            set
            {
                FileName = value;
                OnPropertyChanged("fileName");
            }
        }


        // DateTime createDate
        public DateTime createDate { get; set; }

        // DateTime lastOpenDate
        public DateTime lastOpenDate { get; set; }

        // string entryId
        public string entryId { get; set; }

        // string onlyFileName
        public string onlyFileName
        {
            // fileName may hold a whole path; this keeps only the last segment, so "dir\a.txt"
            // gives "a.txt".
            get { return System.IO.Path.GetFileName(fileName); }
        }

        // string onlyExtension
        public string onlyFileExt
        {
            get { return System.IO.Path.GetExtension(fileName); }
        }

        // contructor
        public FileInfoData()
        {
            try
            {
                // Every new object gets a fresh guid, and loading from a row overwrites it.
                fileInfoGuid = GuidGenerator.NewGuid();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FileInfoData", true);
            }
        }

        /// <summary>
        /// Without tsi the object is queued to be saved on its own. With tsi it is saved together
        /// with the other items of that transaction.
        /// </summary>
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
                ExceptionHandler.HandleException(ex, "FileInfoData.Save", true);
            }
        }

        public void Delete(TransactionSaveItem tsi = null)
        {
            try
            {
                // Deletes go through the same queue, wrapped so that the queue calls
                // DeleteCallback with this object.
                CallbackSaveItem csi = new CallbackSaveItem(FileInfoDataSQLiteCoder.DeleteCallback, this);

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
                ExceptionHandler.HandleException(ex, "FileInfoData.Delete", true);
            }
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
