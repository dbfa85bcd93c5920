/*
 * Commands for bindings. Both subclasses take their predicate through the base, which answers
 * CanExecute and raises CanExecuteChanged on request.
 */
using System;
using System.Windows.Input;

namespace LorsaRix.MelveRio
{
    /// <summary>
    /// Bindable command whose CanExecute is re-evaluated when <see cref="RaiseCanExecuteChanged"/> is called
    /// </summary>
    public abstract class RelayCommandBase : ICommand
    {
        private readonly Func<bool> canExecute;

        public event EventHandler CanExecuteChanged;

        protected RelayCommandBase(Func<bool> canExecute)
        {
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Without a predicate, the command can always execute.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute?.Invoke() ?? true;

        public abstract void Execute(object parameter);

        /// <summary>
        /// The event fires only when this is called, never by itself.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class RelayCommand : RelayCommandBase
    {
        private readonly Action execute;

        public RelayCommand(Action execute, Func<bool> canExecute) : base(canExecute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// Lets code run the action directly without passing a parameter.
        /// </summary>
        public void Execute() => execute();

        public override void Execute(object parameter) => execute();
    }

    public class RelayCommand<T> : RelayCommandBase
    {
        private readonly Action<T> execute;

        public RelayCommand(Action<T> execute, Func<bool> canExecute) : base(canExecute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// A null parameter with a value-type T throws when it is unboxed.
        /// </summary>
        public override void Execute(object parameter) => execute((T)parameter);
    }
}
