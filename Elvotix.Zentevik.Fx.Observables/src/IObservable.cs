using System;
using System.ComponentModel;

namespace Elvotix.Zentevik.Fx.Observables
{
    /// <summary>
    /// An observable item is one that publishes changes to its property states.
    /// In simple terms, an observable is an object that can publish changes to its properties as events. 
    /// These events can be subscribed to by any interested party. In .NET, to have observables we should implement two event handlers
    /// for every property that is to be observed. 
    /// The first event is PropertyChanging and is fired just before the property is changed. This event can be canceled if needed to prevent the property from actually being changed.
    /// The second event is PropertyChanged and is fired after the property has been changed.
    /// The generic event argument provides a means to communicate this information to the event handlers. 
    /// The observable interface requires the implementing class to provide two events only. Each 
    /// observable can re-factor the associated PropertyChange events into its code as needed and incorporate its business rules into the observable.
    /// This interface can be used to extend the functionality provided by the base Model class into a observable model.
    /// </summary>
    public interface IObservable
    {
        /// <summary>
        /// Raised before a property changes. A handler vetoes the change by setting Cancel to true
        /// on the args.
        /// </summary>
        event EventHandler<BasePropertyChangingEventArgs> PropertyChanging;
        /// <summary>
        /// Raised after the change. It carries only the property name, so handlers read the new
        /// value from the sender.
        /// </summary>
        event EventHandler<PropertyChangedEventArgs> PropertyChanged;
    }
}
