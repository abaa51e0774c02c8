using System;
using System.Collections.Generic;
using DataViewModels.Interfaces;

namespace DataViewModels.EventArguments
{
    public class AreasChangedEventArg: EventArgs
    {
        private List<IAreaViewModel> _changedAreas;
        public List<IAreaViewModel> ChangedAreas
        {
            get
            {
                // Never returns null. A null passed to the constructor or setter is replaced by a
                // new empty list on first read.
                return _changedAreas ?? (_changedAreas = new List<IAreaViewModel>());
            }
            set { _changedAreas = value;}
        }

        public AreasChangedEventArg(List<IAreaViewModel> changedAreas)
        {
            // Keeps the caller's list reference, so later changes to that list show through these
            // args.
            ChangedAreas = changedAreas;
        }
    }
}
