using System;
using System.Collections.Generic;

namespace VisioTask
{
    /// <summary>
    /// What a transaction callback of MailReceiverThread adds to MailManager once the received
    /// mails and groups are saved. A default lastReceivedUTC leaves the last received time as it is.
    /// </summary>
    public class AddDataAfterSaveParams
    {
        public List<MailGroupData> addedGroupList;
        public List<MailData> addedMailDataList;
        public List<MailData> updatedMailDataList;
        public DateTime lastReceivedUTC;
        public bool updateAreaManager;
        public bool needToSave;

        public AddDataAfterSaveParams(List<MailGroupData> _addedGroupList, List<MailData> _addedMailDataList, List<MailData> _updatedMailDataList, DateTime _lastReceivedUTC, bool _updateAreaManager)
        {
            addedGroupList = _addedGroupList;
            addedMailDataList = _addedMailDataList;
            updatedMailDataList = _updatedMailDataList;
            lastReceivedUTC = _lastReceivedUTC;
            updateAreaManager = _updateAreaManager;
        }
    }
}
