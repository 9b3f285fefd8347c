using System;
using System.ComponentModel;

namespace Elvotix.Zentevik.Fx.Observables
{
    /// <summary>
    /// An Observable Object is an object that is capable of generating notifications when any of its properties change. 
    /// It provides a couple of events that can be registered to get notified about these changes. The property events have the EventArgs
    /// that determines the change context, for example, the propertyName that changed will be available in the EventArgs.
    /// This object can be adapted in any situation where the Model class needs to be transformed into an observable object.
    /// </summary>
    public abstract class ObservableObject : IObservable
    {
        /// <summary>
        /// Event is fired when any observable property is about to change. This provides an opportunity to cancel the property changed event if absolutely required. 
        /// Always verify that the event is not null before firing.
        /// </summary>
        public event EventHandler<BasePropertyChangingEventArgs> PropertyChanging;

        /// <summary>
        /// Event is fired when the observable property has been changed - This event is fired post property change. Always verify that the event is not null before firing.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> PropertyChanged;

        /// <summary>
        /// Use this to fire the property changing event. This is a helper method that takes the property name and value and constructs the 
        /// PropertyChanging event args based on that. Also check if the PropertyChanging event is null before firing.
        /// </summary>
        protected bool OnPropertyChanging<T>(string propertyName, T newValue)
        {
            // With no subscribers nothing can veto, so the change is allowed.
            if (this.PropertyChanging != null)
            {
                //Create and fire the event args
                PropertyChangingEventArgs<T> args = new PropertyChangingEventArgs<T>(propertyName, newValue);
                // Handlers run in subscription order, and each one can read or overwrite Cancel.
                // The value left by the last handler decides the outcome.
                this.PropertyChanging(this, args);

                //Prevent the property from being set if cancel is true
                return args.Cancel;
            }

            // False means the caller should go ahead and set the property.
            return false;
        }

        /// <summary>
        /// Use this to fire teh property changed event. This is a helper method that takes the property name and constructs the 
        /// PropertyChanged event args based on that. Also check if the PropertyChanged event is null before firing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // Raise this only after the field holds the new value, so handlers that read the
            // property see the change.
            if (this.PropertyChanged != null)
            {
                //Create and fire the the event args.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Derives from PropertyChangedEventArgs so the property name travels the same way as in the
    /// after-change event.
    /// </summary>
    public class BasePropertyChangingEventArgs : PropertyChangedEventArgs
    {
        //This value determined whether the actual property should be changed or not.
        private bool cancel;

        //Constuctors
        public BasePropertyChangingEventArgs(string propertyName)
            : this(propertyName, false)
        {
        }

        public BasePropertyChangingEventArgs(string propertyName, bool cancel)
            :
            base(propertyName)
        {
            // Starts false unless given, so the change goes ahead when no handler sets it.
            this.cancel = cancel;
        }

        //returns the value of cancel.
        public bool Cancel
        {
            get { return this.cancel; }
            set { cancel = value; }
        }
    }

    /// <summary>
    /// Adds the proposed value, so a handler can judge the change before the property is set.
    /// NewValue is read-only and only Cancel can be changed.
    /// </summary>
    public class PropertyChangingEventArgs<T> : BasePropertyChangingEventArgs
    {
        private T newValue;

        //Constructors
        public PropertyChangingEventArgs(string propertyName, T newValue)
            : this(propertyName, newValue, false)
        {
        }

        public PropertyChangingEventArgs(string propertyName, T newValue, bool cancel)
            :
            base(propertyName, cancel)
        {
            this.newValue = newValue;
        }

        public T NewValue
        {
            get { return this.newValue; }
        }
    }
}
