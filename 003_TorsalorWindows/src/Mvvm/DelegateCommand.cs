using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Torsalor.Windows.Mvvm
{
    /// <summary>
    /// Command that runs an action; CanExecute asks the optional predicate.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action execute) : this(execute, null) { }

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute() => _canExecute?.Invoke() ?? true;

        public void Execute() => _execute();

        bool ICommand.CanExecute(object parameter) => CanExecute();

        void ICommand.Execute(object parameter) => Execute();

        private void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Raises CanExecuteChanged whenever the owner of the given property reports it changed.
        /// </summary>
        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> property)
        {
            var member = property.Body as MemberExpression
                         ?? throw new ArgumentException("The expression must name a property.", nameof(property));
            var owner = member.Expression == null
                ? null
                : Expression.Lambda<Func<object>>(Expression.Convert(member.Expression, typeof(object))).Compile()();
            if (owner is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == member.Member.Name) { RaiseCanExecuteChanged(); }
                };
            }
            return this;
        }
    }

    /// <summary>
    /// Command that hands its parameter to the action; it can always run.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        // Nothing changes whether it can run, so the event is never raised.
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public DelegateCommand(Action<T> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public void Execute(T parameter) => _execute(parameter);

        bool ICommand.CanExecute(object parameter) => true;

        void ICommand.Execute(object parameter) => Execute((T)parameter);
    }
}
