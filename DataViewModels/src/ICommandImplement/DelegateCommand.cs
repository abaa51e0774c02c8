using System;
using System.Windows.Input;

namespace DataViewModels.ICommandImplement
{
    /// <summary>
    /// Without a canExecute predicate, the command is always executable. executeAction is required.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private Func<object, bool> canExecute;
        private Action<object> executeAction;

        public DelegateCommand(Action<object> executeAction)
            : this(executeAction, null)
        {
        }

        public DelegateCommand(Action<object> executeAction, Func<object, bool> canExecute)
        {
            if (executeAction == null)
            {
                throw new ArgumentNullException("executeAction");
            }

            this.executeAction = executeAction;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            bool result = true;
            Func<object, bool> canExecuteHandler = this.canExecute;
            if (canExecuteHandler != null)
            {
                result = canExecuteHandler(parameter);
            }

            return result;
        }

        /// <summary>
        /// Raised only by RaiseCanExecuteChanged. Call it whenever anything canExecute depends on
        /// changes, or bound controls keep their old enabled state.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            EventHandler handler = this.CanExecuteChanged;

            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        public void Execute(object parameter)
        {
            // Execute does not consult CanExecute itself, so direct callers must check it first.
            executeAction(parameter);
        }
    }
}
