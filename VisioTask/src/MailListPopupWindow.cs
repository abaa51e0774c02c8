using System.Windows;

namespace VisioTask
{
    /// <summary>
    /// The window a task card keeps for a mail list popped up from it; the card closes it when it
    /// collapses. Nothing in the program opens one.
    /// </summary>
    public class MailListPopupWindow : Window
    {
    }
}
