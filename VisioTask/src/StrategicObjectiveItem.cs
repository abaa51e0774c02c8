using System;
using RentaTix;

namespace VisioTask
{
    /// <summary>
    /// One strategic objective. Deleting only sets a flag, so the row stays and the item can be
    /// restored.
    /// </summary>
    public class StrategicObjectiveItem
    {
        private string Strategic;
        private string StrategicGuid;
        private bool Deleted;

        public string strategic
        {
            get
            {
                return Strategic;
            }
            set
            {
                Strategic = value;
            }
        }

        public string strategicGuid
        {
            get
            {
                return StrategicGuid;
            }
            set
            {
                StrategicGuid = value;
            }
        }

        public bool deleted
        {
            get
            {
                return Deleted;
            }
            set
            {
                Deleted = value;
            }
        }

        public StrategicObjectiveItem()
        {
            try
            {
                // Each new instance gets a fresh GUID, which is the key Save uses to find its row.
                // LoadFromDataRow overwrites it.
                strategicGuid = GuidGenerator.NewGuid();
                deleted = false;
                strategic = "";
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "StrategicObjectiveItem", true);
            }
        }
    }
}
