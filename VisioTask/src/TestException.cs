using System;
using System.Windows;

namespace VisioTask
{
    /** Отладочное средство для тестирования разных ситуаций. Не для клиенсткой части */
    public static class TestException
    {

        /// <summary>
        /// Debug switches set at run time. With all three false, every method here does nothing.
        /// </summary>
        public static bool throwException = false;
        public static bool setAskToThrowException = false;
        public static bool setShowStateMessage = false;

        /** Вызвать исключение для проверки обработки */
        public static void TestThrowException()
        {
            if (throwException == true)
            {
                // The flag is cleared before throwing, so it fires once. The next call passes
                // unless the flag is set again.
                throwException = false;
                throw new Exception("Test Exception throwed");
            }
        }

        /** Вызвать исключение для проверки обработки */
        public static void TestThrowCOMException(string message)
        {
            if (throwException == true)
            {
                throwException = false;
                throw new System.Runtime.InteropServices.COMException("Вызов из функции:" + message + ". Test COMException throwed");
            }
            // Unlike throwException, this mode is never cleared. While it is on, every call asks
            // again.
            if (setAskToThrowException == true)
            {
                // The dialog blocks the calling thread until answered. Only "Yes" throws.
                MessageBoxResult result = MessageBox.Show("Вызов из функции:" + message + ". Хотите вызывать COMException?", "", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    throw new System.Runtime.InteropServices.COMException("Вызов из функции:" + message + ". Test COMException throwed");
                }

            }
        }

        /** Вывести состояние в окно Stop-At-Exception для проверки состояния при исключении */
        public static void TestStatusStop(string message)
        {
            if (setShowStateMessage == true)
            {
                string statusStopMessage = "\nstatus:\n";
                // The unread count is read only once the mail manager exists.
                if (MailManager.mailManager != null)
                {
                    statusStopMessage = statusStopMessage + MailManager.mailManager.areasManager.notSortedMailAreaCtrl.areaInfo.unreadMessageCount.ToString() + " unread messages";
                }
            }
        }
    }

}
