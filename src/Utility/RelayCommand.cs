/*
 * Two ICommand implementations over delegates. The untyped one ignores the parameter when
 * executing but passes it to its predicate. The generic one converts every parameter to T before
 * both calls. Neither raises CanExecuteChanged by itself, so owners call RaiseCanExecuteChanged
 * when the predicate's answer may change.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace GarroTra.Utility
{
    /// <summary>An ICommand over a delegate; CanExecuteChanged is raised by RaiseCanExecuteChanged.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        /// <summary>
        /// Takes the raw parameter, although the action takes none.
        /// </summary>
        private readonly Func<object, bool> _canExecute;

        public RelayCommand(Action execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// With no predicate the command can always execute.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter) => _execute();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// An ICommand whose parameter is converted to T; a string from XAML goes through T's type
    /// converter, so "Normal" becomes a MirrorQuality and "True" a bool.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Conversion runs on every query, so a parameter T's converter cannot handle throws here
        /// as well as in Execute.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute?.Invoke(Convert(parameter)) ?? true;

        public void Execute(object parameter) => _execute(Convert(parameter));

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        private static T Convert(object parameter)
        {
            if (parameter == null)
            {
                // Null gives default(T), for example false for bool or null for a reference type.
                return default(T);
            }
            if (parameter is T value)
            {
                return value;
            }
            // The standard converters throw NotSupportedException when they cannot convert from
            // the parameter's type.
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(parameter);
        }
    }
}
