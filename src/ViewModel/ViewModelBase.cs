/*
 * Base for view models: its setters raise PropertyChanged only for values that actually change,
 * and it runs actions on one Dispatcher shared by every view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace GarroTra.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Static and set for all instances through SetDispatcher; until then Invoke does nothing
        /// and BeginInvoke returns null.
        /// </summary>
        private static Dispatcher _dispatcher;

        public static void SetDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        protected void Invoke(Action a)
        {
            _dispatcher?.Invoke(a);
        }

        protected DispatcherOperation BeginInvoke(Action a)
        {
            return _dispatcher?.BeginInvoke(DispatcherPriority.Background, a);
        }

        /// <summary>
        /// Uses the default equality comparer, so an equal value raises nothing. On a change the
        /// field is assigned first, then PropertyChanged fires, then callback runs with the new
        /// value.
        /// </summary>
        protected void SetProperty<T>(ref T property, T value, Action<T> callback = null, [CallerMemberName]string propertyName = "")
        {
            if (!EqualityComparer<T>.Default.Equals(property, value))
            {
                property = value;
                OnPropertyChanged(propertyName);
                callback?.Invoke(value);
            }
        }

        /// <summary>
        /// Both names default to the caller's name, so a call that passes neither raises the same
        /// event twice. Passing both notifies a second, dependent property.
        /// </summary>
        protected void SetPropertyExtension<T>(ref T property, T value, [CallerMemberName]string propertyName = "", [CallerMemberName] string attachPropertyName = "")
        {
            if (!EqualityComparer<T>.Default.Equals(property, value))
            {
                property = value;
                OnPropertyChanged(propertyName);
                OnPropertyChanged(attachPropertyName);
            }
        }


        protected void OnPropertyChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
