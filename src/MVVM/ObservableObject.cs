/*
 * Base class through which derived objects raise PropertyChanged after changing a property. The
 * event's backing field is excluded from serialization, so subscribers are not serialized with the
 * object. VerifyPropertyName checks a name against the object's public properties; because of its
 * Conditional attribute, calls to it are dropped from non-DEBUG builds.
 */
using System;
using System.ComponentModel;

namespace MVVM
{
    [Serializable]
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected ObservableObject()
        {

        }

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler first means a subscriber removed on another thread after the
            // null check cannot cause a null invocation.
            PropertyChangedEventHandler temp = PropertyChanged;

            if (temp != null)
            {
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
                temp(this, args);
            }
        }

        public bool IsPropertyChangedNotNull()
        {
            return PropertyChanged != null;
        }

        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Null or empty names are accepted without a lookup.
            if (string.IsNullOrEmpty(propertyName)) return;

            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                // The property defaults to false and has a private setter, so only a derived class
                // overriding it to return true turns a bad name into an exception.
                if (ThrowOnInvalidPropertyName)
                    throw new ArgumentException(msg);
            }
        }

        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }
    }
}
