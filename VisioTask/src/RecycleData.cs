using System;
using DataViewModels;
using System.Data.SQLite;
using DataProviders.Enums;
using DataProviders.Interfaces;
using System.IO;

namespace VisioTask
{
    /// <summary>
    /// One recycle-bin entry: the deleted object, its parent needed to put it back, and the delete
    /// session it belongs to.
    /// </summary>
    public class RecycleData
    {
        private string ObjectId;
        private ObjectType ObjectTypeValue;
        private ObjectType ObjectParentType;
        private Object ObjectPointer;
        private string DeleteSessionId;
        private string ObjectParentId;
        private Object ObjectParentPointer;
        private DateTime DeleteDate;
        private string ObjectName;
        private int ObjectSize;

        /// <summary>
        /// Returns the entry itself, so a property path can reach the whole object.
        /// </summary>
        public RecycleData thisInstance
        {
            get { return this; }
        }

        public string objectId
        {
            get { return ObjectId; }
            set { ObjectId = value; }
        }

        public ObjectType objectType
        {
            get { return ObjectTypeValue; }
            set { ObjectTypeValue = value; }
        }

        /// <summary>
        /// Any type not listed shows as "None".
        /// </summary>
        public string objectTypeText
        {
            get
            {
                switch(objectType)
                {
                    case ObjectType.area:
                        return "Task";
                    case ObjectType.fileLink:
                        return "FileLink";
                    case ObjectType.fileInfo:
                        return "FileInfo";
                    case ObjectType.mail:
                        return "Mail";
                    case ObjectType.mailGroup:
                        return "Mail Group";
                    case ObjectType.subtask:
                        return "Subtask";
                    default:
                        return "None";
                }
            }
        }

        public ObjectType objectParentType
        {
            get { return ObjectParentType; }
            set { ObjectParentType = value; }
        }

        public Object objectPointer
        {
            get { return ObjectPointer; }
            set { ObjectPointer = value; }
        }

        public string deleteSessionId
        {
            get { return DeleteSessionId; }
            set { DeleteSessionId = value; }
        }

        /// <summary>
        /// Null when the pointer holds another type, so callers can test the result without
        /// casting.
        /// </summary>
        public MailData mailData
        {
            get
            {
                if (objectPointer is MailData)
                    return (MailData)objectPointer;
                else
                    return null;
            }
        }

        public FileLinkData fileLinkData
        {
            get
            {
                if (objectPointer is FileLinkData)
                    return (FileLinkData)objectPointer;
                else
                    return null;
            }
        }

        /// <summary>
        /// The bridge properties return null for anything but mail.
        /// </summary>
        public string bridgeBody
        {
            get
            {
                if (objectPointer is MailData)
                    return ((MailData)objectPointer).emptyLinesRemovedBody;
                else
                    return null;
            }
        }

        public string bridgeSubject
        {
            get
            {
                if (objectPointer is MailData)
                    return ((MailData)objectPointer).subject;
                else
                    return null;
            }
        }

        public string bridgeDecoratedHeader
        {
            get
            {
                if (objectPointer is MailData)
                    return ((MailData)objectPointer).decoratedHeader;
                else
                    return null;
            }
        }

        public string objectParentId
        {
            get { return ObjectParentId; }
            set { ObjectParentId = value; }
        }

        public Object objectParentPointer
        {
            get { return ObjectParentPointer; }
            set { ObjectParentPointer = value; }
        }

        public DateTime deleteDate
        {
            get { return DeleteDate; }
            set { DeleteDate = value; }
        }

        /// <summary>
        /// The "g" pattern follows the current culture, so this text does not sort by time.
        /// </summary>
        public string deleteDateLocal
        {
            get { return deleteDate.ToString("g"); }
        }

        /// <summary>
        /// A fixed-width, year-first, 24-hour format with seven fractional digits, so ordinal
        /// string order matches time order.
        /// </summary>
        public string sortDeleteDate
        {
            get { return deleteDate.ToString("yyyy-MM-dd HH:mm:ss.fffffff"); }
        }

        public string objectName
        {
            get { return ObjectName; }
            set { ObjectName = value; }
        }

        public int objectSize
        {
            get { return ObjectSize; }
            set { ObjectSize = value; }
        }

        public string objectSizeText
        {
            get 
            {
                // Tests are strictly greater-than, so 1024 shows "1024 b" and 1536 shows "1.500
                // KB". 1048576 * 1024 is 2^30, which fits in an int.
                if (objectSize > 1048576 * 1024)
                    return ((double)objectSize / (1048576 * 1024)).ToString("F3") + " GB";
                else
                    if (objectSize > 1048576)
                        return ((double)objectSize / 1048576).ToString("F3") + " MB";
                    else
                        if (objectSize > 1024)
                            return ((double)objectSize / 1024).ToString("F3") + " KB";
                        else
                            return objectSize.ToString() + " b";
            }
        }

        /// <summary>
        /// Returns an empty string rather than null for every mismatch, unlike the mail bridge
        /// properties.
        /// </summary>
        public string bridgeFileLinkFileName
        {
            get
            {
                if (objectType != DataProviders.Enums.ObjectType.fileLink)
                    return "";

                if (!(objectPointer is FileLinkData))
                    return "";

                FileLinkData fileLinkData = objectPointer as FileLinkData;

                if (fileLinkData.fileInfo == null)
                    return "";

                return fileLinkData.fileInfo.fileName;
            }
        }

        public string bridgeFileLinkLastAccessTime
        {
            get
            {
                if (objectType != DataProviders.Enums.ObjectType.fileLink)
                    return "";

                if (!(objectPointer is FileLinkData))
                    return "";

                FileLinkData fileLinkData = objectPointer as FileLinkData;

                if (fileLinkData.fileInfo == null)
                    return "";

                // Reads the file system on every access. It shows the file's current access time,
                // not a value stored at deletion.
                return File.GetLastAccessTime(fileLinkData.fileInfo.fileName).ToString();                    
            }
        }        

        /// <summary>
        /// A shallow copy: the object and parent pointers are shared with the original.
        /// deleteSessionId is not copied and stays null in the clone. Returns null if construction
        /// fails.
        /// </summary>
        public RecycleData Clone()
        {
            RecycleData newRecycleData = null;

            try
            {
                newRecycleData = new RecycleData();
                
                newRecycleData.objectId = objectId;
                newRecycleData.objectName = objectName;
                newRecycleData.objectParentId = objectParentId;
                newRecycleData.objectParentPointer = objectParentPointer;
                newRecycleData.objectParentType = objectParentType;
                newRecycleData.objectPointer = objectPointer;
                newRecycleData.objectSize = objectSize;
                newRecycleData.objectType = objectType;
                newRecycleData.deleteDate = deleteDate;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "RecycleData.Clone", true);
            }

            return newRecycleData;
        }

        /// <summary>
        /// Only queues the write. DBQueryQueue performs it later with this same instance.
        /// </summary>
        public void Save()
        {
            try
            {
                DBQueryQueue.instance.EnqueueSaveTask(this);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "RecycleData.Save", true);
            }
        }
    }
}
