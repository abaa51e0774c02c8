namespace VisioTask
{
	using System;
	using System.Windows.Controls;

	public class FileLinkDataList : ExtendedObservableCollection<FileLinkData>
	{
        /// <summary>
        /// returns the item with a given file link guid
        /// </summary>
        public FileLinkData GetItemById(string id)
        {
            try
            {
                // Linear scan: the first link with this guid wins, and null is returned when there
                // is none.
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].fileLinkGuid == id)
                    {
                        return this[i];
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetItemById", true);
            }

            return null;
        }


        /// <summary>
        /// Compares onlyFileName, so the folder part of fileName is ignored and case must match
        /// exactly. Every link must have a fileInfo; otherwise the handled exception ends the
        /// search with null.
        /// </summary>
        public FileInfoData FindFileInfoByNameAndEntry(string fileName, string entryId)
        {
            try
            {
                for (int i = 0; i < Count; i++)
                {
                    // both entryIds and filenames should be equal
                    if (this[i].fileInfo.entryId == entryId && this[i].fileInfo.onlyFileName == fileName)
                    {
                        return this[i].fileInfo;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FindFileInfoByNameAndEntry", true);
            }
            return null;
        }

        // also for doublequalification / weird/missing caseing problems
        public FileLinkData FindFileLinkByNameInFolder(FileInfoData fileInfo)
        {
            try
            {
                for (int i = 0; i < Count; i++)
                {
                    // another file info with the same lower cased filename
                    if (fileInfo != this[i].fileInfo)
                    {
                        // ToLower makes "A.TXT" and "a.txt" equal.
                        if (fileInfo.onlyFileName.ToLower() == this[i].fileInfo.onlyFileName.ToLower())
                        {
                            return this[i];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FindFileInfoByNameAndEntry", true);
            }
            return null;
        }
	}
}
