/*
 * ICommand used by view-model buttons. Execute runs _action with the command parameter when the
 * Action<object> constructor was used, and otherwise the parameterless _execute. CanExecute
 * consults the optional predicate.
 */
using System;
using System.Windows.Input;

namespace MVPControlPanel20
{
    /// <summary>
    /// Supports two forms: a parameterless action with an optional predicate, or an
    /// Action&lt;object&gt;. Execute calls the one the constructor set, with or without an
    /// argument.
    /// </summary>
    internal class RelayCommand : ICommand
    {
        #region fields

        private readonly Func<bool> _canExecute;

        private readonly Action _execute;

        /// <summary>
        /// Non-null only after the Action&lt;object&gt; constructor. Its presence makes Execute
        /// ignore _execute, and since _canExecute stays null on that path, CanExecute always
        /// returns true.
        /// </summary>
        private Action<object> _action;

        #endregion fields

        #region Constructors

        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> action)
        {
            _action = action;
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion Constructors

        #region ICommand

        /// <summary>
        /// Forwards handlers to CommandManager.RequerySuggested only when a predicate exists.
        /// Commands without one never raise this event, which matches CanExecute always returning
        /// true for them.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested += value;
                }
            }
            remove
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always executable.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            if (_action != null)
            {
                _action(parameter);
            }
            else
            {
                _execute();
            }
        }

        #endregion ICommand
    }
}
