/*
 * Exercises the two ICommand types. RelayCommand runs its action only while its predicate allows
 * it, and remembers the last parameter. AsyncCommand stays busy from Execute until AsyncFinalize
 * and refuses new runs in that time. The tests drive them through CanExecute, the SafeExecute
 * extension and the helper classes, and count CanExecuteChanged raises.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbelix.Helpers.Commands;
using Xunit;

namespace Obbelix.Tests.Helpers
{
    public class CommandTests
    {
        [Fact]
        public void RelayCommandFollowsCanExecuteAndKeepsTheParameter()
        {
            bool allowed = false;
            var seen = new List<object>();
            // Declared before it is assigned, so the action lambda can capture the command and
            // read its LastParameter when it runs.
            RelayCommand command = null;
            command = new RelayCommand(() => seen.Add(command.LastParameter), () => allowed);
            int changed = 0;
            command.CanExecuteChanged += (s, e) => changed++;

            Assert.False(command.CanExecute(null));
            command.SafeExecute("no");
            Assert.Empty(seen);

            allowed = true;
            // The helper raises CanExecuteChanged, exactly once here, as the count of 1 shows.
            RelayCommandHelper.DoCanExecuteChanged(command);
            Assert.Equal(1, changed);
            Assert.True(command.CanExecute(null));
            command.SafeExecute("yes");
            Assert.Equal(new object[] { "yes" }, seen);
            Assert.Equal("yes", RelayCommandHelper.GetParameter(command));
        }

        [Fact]
        public async Task AsyncCommandIsBusyUntilFinalized()
        {
            var gate = new TaskCompletionSource<bool>();
            // Continuations of done run asynchronously, so SetResult inside the command does not
            // resume the test method inline before the delegate returns.
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            int runs = 0;
            ICommand command = null;
            command = new AsyncCommand(async () =>
            {
                runs++;
                await gate.Task;
                command.AsyncFinalize();
                done.SetResult(true);
            });
            var states = new List<bool>();
            command.CanExecuteChanged += (s, e) => states.Add(command.CanExecute(null));

            Assert.True(command.CanExecute(null));
            command.Execute(null);
            // Execute made the command busy, so the SafeExecute and Execute calls below start no
            // second run and leave runs at 1.
            Assert.False(command.CanExecute(null));
            command.SafeExecute();
            command.Execute(null);
            Assert.Equal(1, runs);

            gate.SetResult(true);
            await done.Task;
            Assert.True(command.CanExecute(null));
            // CanExecuteChanged fired when the run began (false) and again after AsyncFinalize
            // (true).
            Assert.Equal(new[] { false, true }, states);

            command.Execute(null);
            Assert.Equal(2, runs);
        }

        [Fact]
        public void AsyncCommandOverAnActionAlsoAsksCanExecute()
        {
            bool allowed = false;
            int runs = 0;
            var command = new AsyncCommand(() => runs++, () => allowed);

            Assert.False(command.CanExecute(null));
            allowed = true;
            command.SafeExecute();
            Assert.Equal(1, runs);
            // Over a plain action, the command stays busy after the action returns, until
            // AsyncFinalize is called.
            Assert.False(command.CanExecute(null));

            AsyncCommandHelper.AsyncFinalize(command);
            Assert.True(command.CanExecute(null));
        }
    }
}
