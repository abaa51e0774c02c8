using System;
using System.Linq;

namespace DataProviders.Models.APM
{
    /// <summary>
    /// Generic version of AsyncResult for use when there is a return 
    /// value from the asynchronous operation.
    /// </summary>
    /// <typeparam name="TResult">
    /// Type of result returned by the asynchronous operation.
    /// </typeparam>
    internal class AsyncResult<TResult> : AsyncResultNoResult
    {
        // Field that represents the return value
        private TResult m_result = default(TResult);

        // We have to pass our parameter to base because
        // base defines asyncState as a ReadOnly property
        public AsyncResult(AsyncCallback asyncCallback, Object state)
            : base(asyncCallback, state) { }

        /// <summary>
        /// The result is stored before the base completion so a caller woken by that completion
        /// never reads the default value. Keep this order.
        /// </summary>
        public void SetAsCompleted(TResult result, Boolean completedSynchronously)
        {
            // Save the return value for when EndInvoke is called
            m_result = result;

            // Tell the base class to set the completed state
            SetAsCompleted(null, completedSynchronously);
        }

        /// <summary>
        /// This hides the base EndInvoke rather than overriding it, so a caller holding the base
        /// type gets no result. It blocks in the base call and returns the stored value only if
        /// that call returns normally.
        /// </summary>
        new public TResult EndInvoke()
        {
            // Wait until operation has completed 
            base.EndInvoke();

            // Return the result (if above didn't throw)
            return m_result;
        }
    } 
}
