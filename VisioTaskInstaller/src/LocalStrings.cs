namespace VisioTaskInstaller
{
    /// <summary>
    /// Fixed user messages kept as static fields, read without creating an instance.
    /// </summary>
    public class LocalStrings
    {
        public static string initialMailLoadingFailed = "This time I could not download your emails to VisioTask. Please proceed to the next step.";
        public static string finishSuccessful = "VisioTask installation has been completed successfully! We are now ready to launch VisioTask. Enjoy your Projects and Tasks management!";
        public static string finishInitialLoadingFailed = "This time I could not download your emails to VisioTask. Please proceed to the next step.";
        public LocalStrings()
        {
        }
    }
}
