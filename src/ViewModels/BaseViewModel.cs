/*
 * Base class for the view models. It raises PropertyChanged for bindings and holds the shared
 * IsBusy and Title state.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MelveLia.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool isBusy = false;
        /// <summary>
        /// The setter notifies on every assignment, even when the value is unchanged. Subclasses
        /// test IsBusy before network calls and return at once while it is true.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                NotifyPropertyChanged("IsBusy");
            }
        }

        private string title = string.Empty;
        public string Title
        {
            get => title;
            set
            {
                title = value;
                NotifyPropertyChanged("Title");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called with no argument from a property setter, CallerMemberName supplies that
        /// property's name.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// When the new value equals the old one under the default comparer, nothing is stored or
        /// raised and the method returns false. It returns true only after storing the value and
        /// notifying.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }

            backingStore = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }
    }
}
