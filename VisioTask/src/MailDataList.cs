using System;

namespace VisioTask
{
    public class MailDataList : ExtendedObservableCollection<MailData>
    {

        public String areaGuid = "";


        /// <summary>
        /// Linear search by mailGuid. It returns the first match, or null when nothing matches or
        /// the lookup fails.
        /// </summary>
        public MailData GetItemById(String id)
        {
            try
            {
                for (int i = 0; i < this.Count; ++i)
                {
                    if (this[i].mailGuid == id)
                         return this[i]; 
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetItemById");
            }
            return null;
        }


        /// <summary>
        /// Same linear search, by EntryId. It returns the first match, or null.
        /// </summary>
        public MailData GetItemByEntryId(String entryId)
        {
            try
            {
                for (int i = 0; i < this.Count; ++i)
                {
                    if (this[i].EntryId == entryId)
                        return this[i];
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetItemByEntryId");
            }
            return null;
        }
    }
}
