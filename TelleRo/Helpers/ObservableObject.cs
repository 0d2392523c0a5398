/*
 * Base class for objects that notify listeners of property changes: subclasses route their setters
 * through SetProperty, which stores a new value and raises PropertyChanged with the calling
 * member's name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace TelleRo.Helpers
{
    public class ObservableObject : System.ComponentModel.INotifyPropertyChanged
    {
        protected virtual bool SetProperty<T>(
            ref T backingStore, T value,
            [System.Runtime.CompilerServices.CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            // Equal values, by EqualityComparer<T>.Default, leave the field untouched and raise
            // nothing; otherwise onChanged runs before PropertyChanged fires.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
