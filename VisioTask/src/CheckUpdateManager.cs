using System;

namespace VisioTask
{
    /// <summary>
    /// There is no updating service, so only the history of changes is offered: the news and
    /// updates page of the product site, which lists what each version changed.
    /// </summary>
    public static class CheckUpdateManager
    {
        public static void ShowHistoryChanges(bool showErrorPopup)
        {
            try
            {
                System.Diagnostics.ProcessStartInfo sInfo = new System.Diagnostics.ProcessStartInfo("http://www.product-site.example/news_updates.html");
                // On .NET Core the shell has to be asked explicitly to open a URL in the browser.
                sInfo.UseShellExecute = true;
                System.Diagnostics.Process.Start(sInfo);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ShowHistoryChanges", showErrorPopup);
            }
        }
    }
}
