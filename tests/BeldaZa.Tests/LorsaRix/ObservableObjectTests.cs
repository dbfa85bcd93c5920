using System.Collections.Generic;
using LorsaRix.MelveRio;
using Xunit;

namespace BeldaZa.Tests.LorsaRix
{
    public class ObservableObjectTests
    {
        class Vm : ViewModelBase
        {
            public bool IsReady { get => Get(true); set => Set(value, Cmd, Cmd2); }
            public RelayCommand Cmd => Get(() => Runs++, () => IsReady);
            public RelayCommand Cmd2 => Get(() => { }, null);
            public int Runs;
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
            vm.IsReady = true;
            vm.IsReady = false;

            Assert.Equal(new[] { "IsReady", "IsReady" }, changed);
            Assert.Equal(2, canChanged);
            Assert.False(vm.Cmd.CanExecute(null));
            vm.Cmd.Execute();
            Assert.Equal(1, vm.Runs);
        }
    }
}
