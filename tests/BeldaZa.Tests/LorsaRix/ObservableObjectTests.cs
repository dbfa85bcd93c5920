/*
 * Tests property storage and change notification in ObservableObject and ViewModelBase. Values
 * live in a bag keyed by property name and are read with Get and written with Set. Set raises
 * PropertyChanged only when the value differs or was never set before. On a change it also raises
 * CanExecuteChanged on each command passed to it. Commands come from Get with an action and an
 * optional can-execute predicate and are the same instance on each read. Create fills the bag from
 * a dictionary without raising any event.
 */
using System.Collections.Generic;
using LorsaRix.MelveRio;
using Xunit;

namespace BeldaZa.Tests.LorsaRix
{
    public class ObservableObjectTests
    {
        class Vm : ViewModelBase
        {
            /// <summary>
            /// Get(true) makes true the default, and Set names both commands to refresh when the
            /// value changes.
            /// </summary>
            public bool IsReady { get => Get(true); set => Set(value, Cmd, Cmd2); }
            /// <summary>
            /// The predicate reads IsReady, so each change of IsReady flips CanExecute.
            /// </summary>
            public RelayCommand Cmd => Get(() => Runs++, () => IsReady);
            public RelayCommand Cmd2 => Get(() => { }, null);
            public int Runs;
            /// <summary>
            /// NameId values compare by name and id, not by reference.
            /// </summary>
            public NameId<long> Selected { get => Get<NameId<long>>(); set => Set(value); }
            public int Many { get => Get<int>(); set => Set(value, Cmd, Cmd2); }
        }

        class Row : ObservableObject
        {
            public int Notified;
            public Row() { PropertyChanged += (s, e) => Notified++; }
            public string Name { get => Get<string>(); set => Set(value); }
            public int Extra => Get<int>();
        }

        [Fact]
        public void FirstSetNotifiesAndRaisesCommandsCanExecute()
        {
            var vm = new Vm();
            var changed = new List<string>();
            int canChanged = 0;
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            vm.Cmd.CanExecuteChanged += (s, e) => canChanged++;

            Assert.True(vm.Cmd.CanExecute(null));
            vm.IsReady = true; // never set before: counts as changed even though it equals the default
            // An equal value raises nothing, while the change to false on the next line raises
            // again.
            vm.IsReady = true;
            vm.IsReady = false;

            Assert.Equal(new[] { "IsReady", "IsReady" }, changed);
            // Two real changes mean two CanExecuteChanged events on Cmd.
            Assert.Equal(2, canChanged);
            Assert.False(vm.Cmd.CanExecute(null));
            // Execute with no argument still runs the action, so Runs is 1 even though CanExecute
            // is now false.
            vm.Cmd.Execute();
            Assert.Equal(1, vm.Runs);
        }

        [Fact]
        public void EqualNameIdFromAFreshListIsNoChange()
        {
            var vm = new Vm();
            int changed = 0;
            vm.PropertyChanged += (s, e) => changed++;
            vm.Selected = new NameId<long>("Food", 3);
            // A different instance with the same name and id counts as equal, so the count stays
            // at 1.
            vm.Selected = new[] { new NameId<long>("Food", 3) }[0];
            Assert.Equal(1, changed);

            Assert.NotEqual(new NameId<long>("Food", 4), vm.Selected);
            Assert.NotEqual(new NameId<long>("Rent", 3), vm.Selected);
            Assert.Equal("Food", vm.Selected.ToString());
        }

        [Fact]
        public void SetWithSeveralCommandsRaisesEachOnChange()
        {
            var vm = new Vm();
            int raised = 0;
            vm.Cmd.CanExecuteChanged += (s, e) => raised++;
            vm.Cmd2.CanExecuteChanged += (s, e) => raised += 10;
            vm.Many = 1;
            vm.Many = 1;
            // The first set raises both commands (1 + 10 = 11), and the equal second set raises
            // neither.
            Assert.Equal(11, raised);
        }

        [Fact]
        public void CreateFillsPropertiesAndBagSilently()
        {
            // Create sets Name and stores a bag value for the getter-only Extra, and no
            // notification fires. The later setter call is the first one counted.
            var row = ObservableObject.Create<Row>(new Dictionary<string, object> { ["Name"] = "cash", ["Extra"] = 7 });
            Assert.Equal(("cash", 7, 0), (row.Name, row.Extra, row.Notified));
            row.Name = "bank";
            Assert.Equal(1, row.Notified);
        }
    }
}
