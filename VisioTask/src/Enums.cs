namespace VisioTask
{
    /// <summary>
    /// Outcome of a file operation of FileManager.
    /// </summary>
    public enum FileOperationStatus
    {
        ok = 0,
        failed = 1,
        cancelled = 2
    }

    /// <summary>
    /// Outlook item kind of a mail. Stored as int in MailData.mailItemType.
    /// </summary>
    public enum MailItemType
    {
        mailItem = 0,
        meetingItem = 1,
        reportItem = 2
    }

    /// <summary>
    /// Levels of a task, 0-based (PriorityCalculator shifts them to 1-based). Stored as int in
    /// AreaInfoData and MailData, and equal to the index of the level in the task form's list.
    /// </summary>
    public enum UrgencyConst
    {
        low = 0,
        medium = 1,
        high = 2
    }

    public enum ImportanceConst
    {
        low = 0,
        medium = 1,
        high = 2
    }

    public enum RiskConst
    {
        low = 0,
        medium = 1,
        high = 2
    }

    public enum DifficultyConst
    {
        low = 0,
        medium = 1,
        high = 2
    }

    /// <summary>
    /// Colour of an area visual.
    /// </summary>
    public enum ColorConst
    {
    }

    /// <summary>
    /// Result and status codes. The registration codes are the numbers the installer reads from
    /// initialLoading.res: 100 and 116 are success, 103 a wrong key, 104 an expired key, 105 a key
    /// used too often; any other number is an unknown error.
    /// </summary>
    public enum ErrCodesConst
    {
        errOK = 100,
        errUnknown = 101,
        errFreeVersion = 102,
        errWrongRegKey = 103,
        errInvalidKey = 104,
        errKeyLimitReached = 105,
        errRegistered = 106,
        errOutlookNotInstalled = 107,
        errWithoutMailLoading = 108,
        errRegisteredLocal = 116
    }

    /// <summary>
    /// The mode the program was started in (see App).
    /// </summary>
    public enum LaunchMode
    {
        modeNormal = 0,
        modeAppRegistration = 1,
        modeInitialMailLoading = 2
    }

    public static class GlobalParams
    {
        public static LaunchMode appMode = LaunchMode.modeNormal;
    }

    public enum IconSize
    {
        Large = 0,
        Small = 1
    }

    public enum ScrollDirectionEnum
    {
        none = 0,
        scrollOutDown,
        scrollOutUp,
        scrollInDown,
        scrollInUp
    }

    /// <summary>
    /// Where an area visual moves in its priority panel: priority is the panel's index, oldPos
    /// and newPos the slot before and after (-1 = outside the visible part, scrolled in or out in
    /// scrollDirection).
    /// </summary>
    public class Position
    {
        public int priority;
        public int oldPos;
        public int newPos;
        public ScrollDirectionEnum scrollDirection;
    }
}
