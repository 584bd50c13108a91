/*
 * A view-model timer that raises Tick every Interval milliseconds while IsEnabled is true. Loop
 * runs a wait on delayEvent on the thread pool, with Interval as the timeout. A timeout raises
 * Tick, while Stop signals the event so the wait ends early without a Tick. The three commands
 * only flip IsEnabled, whose setter runs Run or Stop and refreshes the commands' CanExecute. After
 * Dispose, delayEvent is null and the setters throw ObjectDisposedException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Helpers
{
    public sealed class TaskTimer : BaseViewModel, IDisposable
    {
        #region Variables
        private int interval = 1000;
        private bool isEnabled;
        /// <summary>
        /// Holds the current wait and is null when no loop is running, which is how Run decides
        /// whether to start Loop.
        /// </summary>
        private Task<bool> delayTask;
        private AutoResetEvent delayEvent;
        #endregion

        #region Constructors
        public TaskTimer()
        {
            this.delayEvent = new AutoResetEvent(false);
            this.StartCommand = new RelayCommand(() => { IsEnabled = true; },
                () => !IsEnabled);
            this.StopCommand = new RelayCommand(() => { IsEnabled = false; },
                () => IsEnabled);
            this.StartStopCommand = new RelayCommand(() => { IsEnabled = !IsEnabled; });
        }
        #endregion

        #region Properties
        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set
            {
                CheckDisposed();
                if (this.isEnabled == value)
                    return;

                if (value)
                    Run();
                else
                    Stop();

                DoPropertyChanged("IsEnabled");

                RelayCommandHelper.DoCanExecuteChanged(this.StopCommand);
                RelayCommandHelper.DoCanExecuteChanged(this.StartCommand);
            }
        }

        public int Interval
        {
            get { return this.interval; }
            set
            {
                CheckDisposed();
                // The check tests the new value, so a zero or negative value is rejected.
                if (value <= 0)
                    throw new ArgumentOutOfRangeException();

                // Stop waits for the running wait to end before the new interval is stored. If the
                // old loop has not yet exited when Run sees delayTask set, no second loop starts;
                // the old loop finds IsEnabled true again and continues with the new interval.
                if (this.IsEnabled)
                {
                    this.Stop();
                    this.interval = value;
                    this.Run();
                }
                else
                    this.interval = value;

                DoPropertyChanged("Interval");
            }
        }

        public ICommand StartCommand { get; private set; }

        public ICommand StopCommand { get; private set; }

        public ICommand StartStopCommand { get; private set; }
        #endregion

        #region Events
        public event Action Tick;
        #endregion

        #region Methods
        private void CheckDisposed()
        {
            if (this.delayEvent == null)
                throw new ObjectDisposedException("TaskTimer");
        }

        private void Run()
        {
            if (this.isEnabled)
                throw new InvalidOperationException();

            this.isEnabled = true;

            // запуск циклы
            if (this.delayTask == null)
                Loop();
        }

        private void Stop()
        {
            if (!this.isEnabled)
                throw new InvalidOperationException();

            this.isEnabled = false;
            // Set wakes the pending WaitOne with true, so the loop skips Tick; Wait blocks until
            // that wait task finishes.
            this.delayEvent.Set();
            this.delayTask.Wait();
        }

        private async void Loop()
        {
            while (this.IsEnabled)
            {
                this.delayTask = Task.Run(() => this.delayEvent.WaitOne(this.Interval));

                // если ожидание не было прервано - генерация вызова Tick
                if (!await this.delayTask &&
                    this.Tick != null)
                    this.Tick();
            }

            this.delayTask = null;
        }

        public void Dispose()
        {
            if (this.delayEvent == null)
                return;

            // Disabling first stops the loop before the event it waits on is disposed.
            this.IsEnabled = false;
            this.delayEvent.Dispose();
            this.delayEvent = null;
        }
        #endregion
    }
}
