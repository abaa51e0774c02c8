using System;
using System.Collections.Generic;

namespace VisioTask
{
    /// <summary>
    /// Event args for use with a RedrawAreasEvent
    /// </summary>
    public class RedrawAreasEventArgs : EventArgs
    {
        /// <summary>
        /// OnRaiseRedrawAreasEvent may append a timestamp to this before handlers see it.
        /// </summary>
        private string message;
        /// <summary>
        /// The field IsScroll and the property isScroll differ only in case.
        /// </summary>
        private bool IsScroll;

        public RedrawAreasEventArgs(string functionName, bool IsScroll)
        {
            message = functionName;
            // isScroll here is the property. The parameter IsScroll hides the field of the same
            // name, so writing through the property is what stores the value.
            isScroll = IsScroll;
        }

        // properties
        public string Message
        {
            get
            {
                return message;
            }

            set
            {
                message = value;
            }
        }

        public bool isScroll
        {
            get
            {
                return IsScroll;
            }

            set
            {
                IsScroll = value;
            }
        }

    }

    /// <summary>
    /// Carries only the name of the request. ResortRecycle passes "ResortRecycle".
    /// </summary>
    public class NamedEventArgs : EventArgs
    {
        public string eventName;

        public NamedEventArgs(string _eventName)
        {
            eventName = _eventName;
        }
    }

    /// <summary>
    /// Event args for use with RaiseAnimateRecycleEvent
    /// </summary>
    public class AnimateRecycleEventArgs : EventArgs
    {
        /// <summary>
        /// Names the caller that asked for the animation.
        /// </summary>
        public string fromFunction = "";

        public AnimateRecycleEventArgs(string _fromFunction)
        {
            fromFunction = _fromFunction;
        }
    }

    /// <summary>
    /// Event args for use with a DeleteAreaEvent
    /// </summary>
    public class DeleteAreaEventArgs : EventArgs
    {
        public AreaCtrl areaCtrl;

        public DeleteAreaEventArgs(AreaCtrl areaControl)
        {
            areaCtrl = areaControl;
        }

    }

    /// <summary>
    /// Event args for use with a RecycleDataItemsEvent
    /// </summary>
    public class RecycleDataItemsEventArgs : EventArgs
    {
        /// <summary>
        /// Each instance gets its own list, which the constructors then fill.
        /// </summary>
        public List<Object> dataItems = new List<object>();
        /// <summary>
        /// True unless a constructor is given a different value. The parameterless constructor
        /// keeps it true.
        /// </summary>
        public bool animateRecycle = true;

        public RecycleDataItemsEventArgs()
        {

        }

        /// <summary>
        /// The item is added as given. A null item becomes a null entry.
        /// </summary>
        public RecycleDataItemsEventArgs(Object item, bool isAnimateRecycle)
        {
            try
            {
                animateRecycle = isAnimateRecycle;

                AddDataItem(item);                
            }
            catch(Exception e)
            {
                ExceptionHandler.HandleException(e, "RecycleDataItemsEventArgs", true);
            }
        }

        /// <summary>
        /// The items are copied into this instance's list, so later changes to the caller's list do
        /// not reach the event; the objects themselves are shared. A null list is caught and leaves
        /// dataItems empty.
        /// </summary>
        public RecycleDataItemsEventArgs(List<Object> items, bool isAnimateRecycle)
        {
            try
            {
                animateRecycle = isAnimateRecycle;

                for (int i = 0; i < items.Count; i++)
                {
                    dataItems.Add(items[i]);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "RecycleDataItemsEventArgs", true);
            }
        }

        public void AddDataItem(Object item)
        {
            try
            {
                dataItems.Add(item);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "AddDataItem", true);
            }
        }
    }

    /// <summary>
    /// Event args for use with StartClassifyMailEvent
    /// </summary>
    public class StartClassifyMailEventArgs : EventArgs
    {

    }

    /// <summary>
    /// Event args for use with EndClassifyMailEvent
    /// </summary>
    public class EndClassifyMailEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Publisher to throw events for the application
    /// </summary>
    public class Publisher
    {

        /// <summary>
        /// Points at the most recently constructed Publisher. Every constructor overwrites it.
        /// </summary>
        public static Publisher publisher;

        /// <summary>
        /// Register this instance before anything calls Publisher.publisher.
        /// </summary>
        public Publisher()
        {
            publisher = this;
        }

        /// <summary>
        /// Called when the areas need to be redrawn
        /// </summary>
        public event EventHandler<RedrawAreasEventArgs> RaiseRedrawAreasEvent;

        /// <summary>
        /// Called after the areas have been redrawn
        /// </summary>
        public event EventHandler<EventArgs> RaiseAfterRedrawAreasEvent;

        /// <summary>
        /// Called when deleting a task
        /// </summary>
        public event EventHandler<DeleteAreaEventArgs> RaiseDeleteAreaEvent;

        /// <summary>
        /// Called when multiple data items need to be added to the recycle
        /// </summary>
        public event EventHandler<RecycleDataItemsEventArgs> RaiseRecycleDataItemsEvent;

        /// <summary>
        /// Called when the recycle needs to animate
        /// </summary>
        public event EventHandler<AnimateRecycleEventArgs> RaiseAnimateRecycleEvent;

        /// <summary>
        /// Called when the mail classifier needs to start classifying mail
        /// </summary>
        public event EventHandler<StartClassifyMailEventArgs> RaiseStartClassifyMailEvent;

        /// <summary>
        /// Called when the mail classifier has finished
        /// </summary>
        public event EventHandler<EndClassifyMailEventArgs> RaiseEndClassifyMailEvent;
               
        /// <summary>
        /// Called when a resort of the recycle is needed
        /// </summary>
        public event EventHandler<NamedEventArgs> RaiseResortRecycleEvent;

        /// <summary>
        /// Called when a resort of the recycle is needed
        /// </summary>
        public void ResortRecycle()
        {
            // Handler exceptions are already caught in the On method. This outer catch covers
            // building the arguments.
            try
            {
                OnRaiseResortRecycleEvent(new NamedEventArgs("ResortRecycle"));
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "ResortRecycleEvent", true);
            }
        }

        /// <summary>
        /// Resorts the recycle
        /// </summary>
        protected virtual void OnRaiseResortRecycleEvent(NamedEventArgs e)
        {
            try
            {
                // The handler is copied to a local before the null check, so an unsubscribe
                // between check and call cannot leave a null delegate to invoke. The other On
                // methods follow the same pattern.
                EventHandler<NamedEventArgs> raiseEvent = RaiseResortRecycleEvent;
                if (raiseEvent != null)
                    raiseEvent(this, e);
            }
            catch (Exception excep)
            {
                ExceptionHandler.HandleException(excep, "OnRaiseResortRecycleEvent", true);
            }
        }

        /// <summary>
        /// Event to call when the areas need to be redrawn
        /// </summary>
        public void RedrawAreasEvent(string message, bool isScroll)
        {
            try
            {
                // A new arguments object per call keeps the timestamp appended by
                // OnRaiseRedrawAreasEvent from piling up.
                OnRaiseRedrawAreasEvent(new RedrawAreasEventArgs(message, isScroll));
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "RedrawAreasEvent", true);
            }
        }

        /// <summary>
        /// Event to call after the areas need to be redrawn
        /// </summary>
        public void AfterRedrawAreasEvent()
        {
            try
            {
                OnAfterRaiseRedrawAreasEvent(new EventArgs());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "RedrawAreasEvent", true);
            }
        }

        /// <summary>
        /// Called when a new data item needs to be added to the recycle
        /// </summary>
        public void RecycleDataItems(Object item, bool isAnimateRecycle)
        {
            try
            {
                // Each call raises one event holding a single item.
                OnRaiseRecycleDataItemsEvent(new RecycleDataItemsEventArgs(item, isAnimateRecycle));
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "RecycleDataItems", true);
            }
        }

        /// <summary>
        /// Called when new data items need to be added to the recycle
        /// </summary>
        public void RecycleDataItems(List<Object> items, bool isAnimateRecycle)
        {
            try
            {                
                // Raises one event for the whole batch, so handlers can treat the items together.
                OnRaiseRecycleDataItemsEvent(new RecycleDataItemsEventArgs(items, isAnimateRecycle));
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "RecycleDataItems", true);
            }
        }

        /// <summary>
        /// Called when any stuff need to be deleted for an AreaCtrl needs
        /// </summary>
        public void DeleteAreaEvent(AreaCtrl areaCtrl)
        {
            try
            {
                OnRaiseDeleteAreaEvent(new DeleteAreaEventArgs(areaCtrl));
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "DeleteAreaEvent", true);
            }
        }

        /// <summary>
        /// Called when the recycle needs to animate
        /// </summary>
        public void AnimateRecycle(string _fromFunction)
        {
            try
            {
                OnRaiseAnimateRecycleEvent(new AnimateRecycleEventArgs(_fromFunction));
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "AnimateRecycle", true);
            }
        }

        /// <summary>
        /// Called when the mail classifier needs to start classifying mail
        /// </summary>
        public void StartClassifyMail()
        {
            try
            {
                OnRaiseStartClassifyMailEvent(new StartClassifyMailEventArgs());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "StartClassifyMail", true);
            }
        }

        /// <summary>
        /// Called when the mail classifier has finished
        /// </summary>
        public void EndClassifyMail()
        {
            try
            {

                OnRaiseEndClassifyMailEvent(new EndClassifyMailEventArgs());
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "EndClassifyMail", true);
            }

        }

        //--------------------------------------------
        // On event functions
        //--------------------------------------------

        /// <summary>
        /// Called when the areas need to be redrawn
        /// </summary>
        protected virtual void OnRaiseRedrawAreasEvent(RedrawAreasEventArgs e)
        {
            try
            {
                EventHandler<RedrawAreasEventArgs> raiseEvent = RaiseRedrawAreasEvent;
                if (raiseEvent != null)
                {
                    // The timestamp is appended only when at least one subscriber exists. It
                    // mutates the arguments, so raising the same object twice appends twice.
                    e.Message += string.Format(" at {0}", System.DateTime.Now.ToString());
                    raiseEvent(this, e);
                }
            }
            catch (Exception excep)
            {
                ExceptionHandler.HandleException(excep, "OnRaiseRedrawAreasEvent", true);
            }
        }

        /// <summary>
        /// Called after the areas need to be redrawn
        /// </summary>
        protected virtual void OnAfterRaiseRedrawAreasEvent(EventArgs e)
        {
            try
            {
                EventHandler<EventArgs> raiseEvent = RaiseAfterRedrawAreasEvent;
                if (raiseEvent != null)
                    raiseEvent(this, e);
            }
            catch (Exception excep)
            {
                ExceptionHandler.HandleException(excep, "OnAfterRaiseRedrawAreasEvent", true);
            }
        }

        /// <summary>
        /// Called when an area is deleted
        /// </summary>
        protected virtual void OnRaiseDeleteAreaEvent(DeleteAreaEventArgs e)
        {
            try
            {
                EventHandler<DeleteAreaEventArgs> raiseEvent = RaiseDeleteAreaEvent;
                if (raiseEvent != null)
                    raiseEvent(this, e);
            }
            catch (Exception excep)
            {
                ExceptionHandler.HandleException(excep, "OnRaiseDeleteAreaEvent", true);
            }
        }

        /// <summary>
        /// Called when the recycledataitems are needed
        /// </summary>
        protected virtual void OnRaiseRecycleDataItemsEvent(RecycleDataItemsEventArgs e)
        {
            try
            {
                EventHandler<RecycleDataItemsEventArgs> raiseEvent = RaiseRecycleDataItemsEvent;
                if (raiseEvent != null)
                    raiseEvent(this, e);
            }
            catch (Exception excep)
            {
                ExceptionHandler.HandleException(excep, "OnRaiseRecycleDataItemsEvent", true);
            }
        }

        /// <summary>
        /// Called when the recycle needs to animate
        /// </summary>
        protected virtual void OnRaiseAnimateRecycleEvent(AnimateRecycleEventArgs e)
        {
            try
            {
                EventHandler<AnimateRecycleEventArgs> raiseEvent = RaiseAnimateRecycleEvent;
                if (raiseEvent != null)
                    raiseEvent(this, e);
            }
            catch (Exception excep)
            {
                ExceptionHandler.HandleException(excep, "OnRaiseAnimateRecycleEvent", true);
            }
        }

        /// <summary>
        /// Called when the mail classifier needs to start classifying mail
        /// </summary>
        protected virtual void OnRaiseStartClassifyMailEvent(StartClassifyMailEventArgs e)
        {
            try
            {
                EventHandler<StartClassifyMailEventArgs> raiseEvent = RaiseStartClassifyMailEvent;
                if (raiseEvent != null)
                    raiseEvent(this, e);
            }
            catch (Exception excep)
            {
                ExceptionHandler.HandleException(excep, "OnRaiseStartClassifyMailEvent", true);
            }
        }

        /// <summary>
        /// Called when the mail classifier has finished
        /// </summary>
        protected virtual void OnRaiseEndClassifyMailEvent(EndClassifyMailEventArgs e)
        {
            try
            {
                EventHandler<EndClassifyMailEventArgs> raiseEvent = RaiseEndClassifyMailEvent;
                if (raiseEvent != null)
                    raiseEvent(this, e);
            }
            catch (Exception excep)
            {
                ExceptionHandler.HandleException(excep, "OnRaiseEndClassifyMailEvent", true);
            }
        }

    }

}
