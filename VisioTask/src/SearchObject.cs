using System.Collections.Generic;
using System.Threading;
using DataProviders.Enums;

namespace VisioTask
{
    /// <summary>
    /// A search queued with DBQueryQueue.EnqueueSearchTask. The coder of objectType appends its
    /// hits to searchResults; endEvent, when set, is signalled after the search has run.
    /// </summary>
    public class SearchObject
    {
        public string searchString = "";
        public ObjectType objectType = ObjectType.none;
        public List<SearchResultObject> searchResults = new List<SearchResultObject>();
        public ManualResetEvent endEvent;
    }

    public class SearchResultObject
    {
        public string objectGuid = "";
        public ObjectType objectType = ObjectType.none;
    }
}
