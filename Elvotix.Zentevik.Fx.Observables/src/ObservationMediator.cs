using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Elvotix.Zentevik.Fx.Observables
{
    /// <summary>
    /// Observation mediator does exactly what it says. It mediates the interaction between the observable and the observer. A great advantage of mediator interactions is that the observable 
    /// item is de-coupled from the observer. This implies that the observer can be changed in time without effecting the source. The mediator also injects other business rules like
    /// cancellation as well as binding context.
    /// </summary>
    public class ObservationMediator<TBinding, UObservable> where UObservable : IObservable
    {
        /// <summary>
        /// Holds a table of the observables to the bindings. The binding for a given observable can be retrieved from this table.
        /// In case the change events have been fired on multiple observables with the same binding, then the registered event handler 
        /// can tell differentiate between which observable property has changed giving rise to the event.
        /// </summary>
        private Dictionary<UObservable, TBinding> table;

        /// <summary>
        /// Initializes the mediator with an empty table.
        /// </summary>
        public ObservationMediator()
        {
            this.table = new Dictionary<UObservable, TBinding>();
        }

        /// <summary>
        /// Returns the first observable whose binding equals the given one, scanning the whole
        /// table, so the cost grows with the number of bound observables. If several observables
        /// share the binding, which one is returned depends on dictionary enumeration order.
        /// Returns default (null for reference types) when nothing matches.
        /// </summary>
        public UObservable GetObservable(TBinding binding)
        {
            foreach (KeyValuePair<UObservable, TBinding> pair in this.table)
            {
                // Equals is called on the stored binding, so a null binding stored in the table
                // throws NullReferenceException here.
                if (pair.Value.Equals(binding))
                {
                    return pair.Key;
                }
            }

            return default(UObservable);
        }

        /// <summary>
        /// Throws KeyNotFoundException if the observable was never bound or has been unbound.
        /// </summary>
        public TBinding GetBinding(UObservable observable)
        {
            return this.table[observable];
        }

        /// <summary>
        /// Event is fired just before a property is about to be changed on the observable. This provides an opportunity for the view to cancel the change if it wants to.
        /// </summary>
        public event EventHandler <ChangeEventArgs<BasePropertyChangingEventArgs, TBinding, UObservable>> PropertyChanging;

        /// <summary>
        /// Event is fired after a property is changed on the observable.
        /// </summary>
        public event EventHandler<ChangeEventArgs<PropertyChangedEventArgs, TBinding, UObservable>> PropertyChanged;

        protected void OnBeforeProperyChange(UObservable sender, BasePropertyChangingEventArgs e)
        {
            if (this.PropertyChanging != null)
            {
                // The same args object the observable raised is passed on, so a handler that sets
                // Cancel on PropertyEventArgs vetoes the change in the observable. Throws
                // KeyNotFoundException if the sender is not in the table.
                this.PropertyChanging.Invoke(this, new ChangeEventArgs<BasePropertyChangingEventArgs, TBinding, UObservable>(e, this.table[sender], sender));
            }
        }

        protected void OnAfterProperyChange(UObservable sender, PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new ChangeEventArgs<PropertyChangedEventArgs, TBinding, UObservable>(e, this.table[sender], sender));
            }
        }

        //Register the observable
        public void Bind(UObservable observable, TBinding binding)
        {
            // Add comes before subscribing so that binding the same observable twice throws and
            // never attaches a second pair of handlers, which would forward every notice twice.
            this.table.Add(observable, binding);

            observable.PropertyChanging += new EventHandler<BasePropertyChangingEventArgs>(observable_BeforePropertyChange);
            observable.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(observable_AfterPropertyChange);
        }

        public void UnBind(UObservable observable)
        {
            // Remove returns false for an unknown observable, and unsubscribing a handler that was
            // never attached does nothing, so unbinding twice is harmless.
            this.table.Remove(observable);
            // A new delegate built from the same instance and method compares equal to the one
            // added in Bind, so this removal finds it.
            observable.PropertyChanging -= new EventHandler<BasePropertyChangingEventArgs>(observable_BeforePropertyChange);
            observable.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(observable_AfterPropertyChange);
        }

        public void UnBindAll()
        {
            // Handlers are detached while iterating and the table is cleared only afterwards,
            // because changing the dictionary inside the loop would invalidate the enumerator.
            foreach (UObservable observable in this.table.Keys)
            {
                observable.PropertyChanging -= new EventHandler<BasePropertyChangingEventArgs>(observable_BeforePropertyChange);
                observable.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(observable_AfterPropertyChange);
            }

            this.table.Clear();
        }

        private void observable_AfterPropertyChange(object sender, PropertyChangedEventArgs e)
        {
            // Only this mediator's handlers reach here, and Bind subscribes them only on
            // UObservable instances, so the cast holds when observables pass themselves as sender.
            UObservable observable = (UObservable)sender;
            this.OnAfterProperyChange(observable, e);
        }

        private void observable_BeforePropertyChange(object sender, BasePropertyChangingEventArgs e)
        {
            UObservable observable = (UObservable)sender;
            this.OnBeforeProperyChange(observable, e);
        }
    }

    /// <summary>
    /// Carries the original property event args together with the binding and the observable that
    /// raised it, so one handler can serve many observables.
    /// </summary>
    public class ChangeEventArgs<TEventArgs, TBinding, UObservable>: EventArgs  where TEventArgs : EventArgs where UObservable : IObservable
    {
        private TBinding binding;
        private TEventArgs propertyEventArgs;
        private UObservable observable;

        public ChangeEventArgs(TEventArgs propertyEventArgs, TBinding binding, UObservable observable)
        {
            this.propertyEventArgs = propertyEventArgs;
            this.binding = binding;
            this.observable = observable;
        }
        public TEventArgs PropertyEventArgs
        {
            get { return propertyEventArgs; }
            set { propertyEventArgs = value; }
        }

        public TBinding Binding
        {
            get { return binding; }
            set { binding = value; }
        }

        public UObservable Observable
        {
            get
            {
                return this.observable;
            }
            set
            {
                this.observable = value;
            }
        }
    }
}
