namespace VisioTask.Controls
{
    /// <summary>
    /// Whether a part of a control (the mail preview) was shown or hidden.
    /// </summary>
    public enum SizeChangedState
    {
        Expanded,
        Collapsed
    }
}
