/*
 * Tests the mediator that binds observable objects to Windows Forms labels and passes their change
 * notices on with the bound label. Counter raises a cancellable changing notice before storing and
 * a changed notice after. The tests check that a mediator changing handler can veto a value, that
 * an observable already bound cannot be bound again, and that unbinding one or all stops the
 * notices and clears the lookup in both directions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elvotix.Zentevik.Fx.Observables;
using Xunit;

namespace SingaporeUploader.Tests
{
    public class ObservablesTests
    {
        /// <summary>
        /// An observable whose property asks its PropertyChanging handlers first.
        /// </summary>
        private class Counter : ObservableObject
        {
            private int value;

            public int Value
            {
                get { return value; }
                set
                {
                    // A true result means a handler cancelled, so the setter returns without
                    // storing or raising PropertyChanged.
                    if (OnPropertyChanging("Value", value)) return;
                    this.value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        [Fact]
        public void AChangingHandlerOfTheMediatorCancelsTheChange()
        {
            ObservationMediator<Label, Counter> mediator = new ObservationMediator<Label, Counter>();
            Counter counter = new Counter();
            Label label = new Label();
            List<string> changed = new List<string>();
            mediator.Bind(counter, label);
            // Cancels any negative new value; the cast holds because Counter passes its new value
            // as an int.
            mediator.PropertyChanging += (s, e) => e.PropertyEventArgs.Cancel = ((PropertyChangingEventArgs<int>)e.PropertyEventArgs).NewValue < 0;
            mediator.PropertyChanged += (s, e) => changed.Add(e.PropertyEventArgs.PropertyName + " of " + e.Binding.Name);
            // The name is set after Bind, yet the notice reads "label", so the binding's name is
            // read when a notice is raised.
            label.Name = "label";

            // The -1 is vetoed, so the value stays 0 and no changed notice is recorded; only the
            // set to 3 is.
            counter.Value = -1;
            Assert.Equal(0, counter.Value);
            counter.Value = 3;
            Assert.Equal(3, counter.Value);
            Assert.Equal(new[] { "Value of label" }, changed);
        }

        [Fact]
        public void BindingTwiceThrowsAndUnbindingStopsTheNotices()
        {
            ObservationMediator<Label, Counter> mediator = new ObservationMediator<Label, Counter>();
            Counter first = new Counter();
            Counter second = new Counter();
            Label firstLabel = new Label();
            Label secondLabel = new Label();
            int notices = 0;
            mediator.PropertyChanged += (s, e) => notices++;
            mediator.Bind(first, firstLabel);
            mediator.Bind(second, secondLabel);

            // first is already bound, so binding it to another label throws ArgumentException and
            // the earlier bindings stay as they were.
            Assert.Throws<ArgumentException>(() => mediator.Bind(first, secondLabel));
            Assert.Same(second, mediator.GetObservable(secondLabel));
            Assert.Same(firstLabel, mediator.GetBinding(first));
            first.Value = 1;
            Assert.Equal(1, notices);

            mediator.UnBind(first);
            // A second UnBind of the same object does not throw; afterwards GetBinding throws
            // KeyNotFoundException while GetObservable gives null.
            mediator.UnBind(first);
            first.Value = 2;
            Assert.Equal(1, notices);
            Assert.Throws<KeyNotFoundException>(() => mediator.GetBinding(first));
            Assert.Null(mediator.GetObservable(firstLabel));

            // UnBindAll removes the remaining binding, so setting second raises no further notice.
            mediator.UnBindAll();
            second.Value = 2;
            Assert.Equal(1, notices);
            Assert.Null(mediator.GetObservable(secondLabel));
        }
    }
}
