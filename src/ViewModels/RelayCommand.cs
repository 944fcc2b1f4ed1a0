/*
 * Adapts a parameterless or single-parameter delegate to WPF's ICommand. Whether the command can
 * run is set by an IsEnabled flag rather than by a predicate.
 */
using System;
using System.Windows.Input;

namespace FileJuggler.ViewModels
{
    public class RelayCommand : ICommand
    {
        private readonly Action handler;
        private readonly Action<object> parameterHandler;
        /// <summary>
        /// Starts false, so a new command cannot execute until IsEnabled is set to true.
        /// </summary>
        private bool isEnabled;

        public RelayCommand(Action handler)
        {
            this.handler = handler;
        }
        public RelayCommand(Action<object> handler)
        {
            this.parameterHandler = handler;
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            // CanExecuteChanged fires only when the value actually changes, which prompts WPF to
            // query CanExecute again.
            set
            {
                if (value != isEnabled)
                {
                    isEnabled = value;
                    if (CanExecuteChanged != null)
                    {
                        CanExecuteChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public bool CanExecute(object parameter)
        {
            return IsEnabled;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Each constructor fills only one of the two delegate fields, and the command parameter is
        /// passed only to the Action&lt;object&gt; form.
        /// </summary>
        public void Execute(object parameter)
        {
            if (handler != null)
            {
                handler();
            }
            if (parameterHandler != null)
            {
                parameterHandler(parameter);
            }
        }
    }

}
