using System;

namespace VisioTask
{	
	/// <summary>
	/// Pairs a DbQueryCallback with the two arguments it will later be called with.
	/// </summary>
	public class CallbackItem<T1, T2> : ICallbackItem        
    {
        public DbQueryCallback<T1, T2> Callback { get; set; }
        
        public T1 CallbackParam1 { get; set; }      
        public T2 CallbackParam2 { get; set; }

        public CallbackItem(DbQueryCallback<T1,T2> callback,  T1 callbackParam1, T2 callbackParam2)
        {
            // A null callback throws NullReferenceException, not ArgumentNullException. Both
            // parameters may be null or default.
            if (callback == null)
            {
                throw new NullReferenceException("callback");
            }
            Callback = callback;
            CallbackParam1 = callbackParam1;
            CallbackParam2 = callbackParam2;
        }

        /// <summary>
        /// Runs the callback synchronously on the caller's thread.
        /// </summary>
        public void Execute()
        {
            Callback(CallbackParam1, CallbackParam2);
        }
    }
}
