using System;
using System.Windows;

namespace VisioTask.Controls
{
    /// <summary>
    /// Hands event subscribers the window that should be shown.
    /// </summary>
    public class ShowDialogWindowEventArg : EventArgs
    {
        public Window Window { get; set; }

        public ShowDialogWindowEventArg(Window window)
        {
            Window = window;
        }
    }
}
