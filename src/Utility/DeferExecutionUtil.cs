/*
 * Debounces an asynchronous action. Each Reset cancels a run that is still in progress and
 * restarts a DispatcherTimer. The action fires once Threshold passes with no further Reset, and it
 * receives the current cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace GarroTra.Utility
{
    public class DeferExecutionUtil
    {
        private DispatcherTimer _timer;
        private Task _task;
        private CancellationTokenSource _cts;
        public TimeSpan Threshold { get; private set; }
        public Func<CancellationToken, Task> Action { get; private set; }

        public DeferExecutionUtil(TimeSpan threshold, Func<CancellationToken, Task> action)
        {
            this.Threshold = threshold;
            this.Action = action ?? throw new ArgumentNullException(nameof(action));
            this._timer = new DispatcherTimer();
            this._timer.Interval = Threshold;
            _timer.Tick += Run_Interval;
            _cts = new CancellationTokenSource();
        }

        private void Run_Interval(object sender, EventArgs e)
        {
            // Stopping the timer first makes each tick one-shot; without it the action would
            // repeat every Threshold.
            _timer.Stop();
            _task = Action(_cts.Token);
        }

        public void Reset()
        {
            CancelIfRunning();
            _timer.Stop();
            _timer.Start();
        }

        public void CancelIfRunning()
        {
            if (_task?.IsCompleted == false)
            {
                _cts.Cancel();
            }

            // A fresh source is created even when nothing was cancelled, so the next run gets a
            // token free of earlier cancellations.
            _cts = new CancellationTokenSource();
        }
    }


}
