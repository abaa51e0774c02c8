using System;

namespace VisioTask.Controls
{
    /// <summary>
    /// Carries how much the width changed and the size-change state with it.
    /// </summary>
    public class SizeChangedArgs : EventArgs
    {
        public double WidthChange { get; set; }

        public SizeChangedState SizeChangedState { get; set; }

        public SizeChangedArgs(double widthChange, SizeChangedState sizeChangedState)
        {
            WidthChange = widthChange;
            this.SizeChangedState = sizeChangedState;
        }
    }
}
