using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace VisioTask
{
    public class SynchronizationService
    {
        public static SynchronizationService Instance = null;
        public static SynchronizationService instance
        {
            get
            {
                if (Instance==null)
                {
                    Instance = new SynchronizationService();
                }
                return Instance;
            }
        }
        /// <summary>
        /// Initial and maximum count of 1, so each semaphore admits one holder at a time.
        /// </summary>
        public Semaphore receiveThreadSemaphore;
        public Semaphore loadMailThreadSemaphore;

        /// <summary>
        /// Unlike a Mutex, either semaphore may be released by a thread other than the one that
        /// took it.
        /// </summary>
        public SynchronizationService(){
            receiveThreadSemaphore = new Semaphore(1,1);
            loadMailThreadSemaphore = new Semaphore(1, 1);
        }
    }
}
