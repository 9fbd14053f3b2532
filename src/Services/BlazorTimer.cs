/*
 * Wraps a System.Timers.Timer and re-raises its Elapsed event as the parameterless OnElapsed
 * action. SetTimer must run before ResetTimer or StopTimer, because both use the timer field that
 * SetTimer creates.
 */
using System;
using System.Timers;

namespace BelraNo.Client.Services
{
    public class BlazorTimer
    {
        private System.Timers.Timer _timer;

        public void SetTimer(double interval, bool repeat)
        {
            _timer = new System.Timers.Timer(interval);
            _timer.Elapsed += NotifyTimerElapsed;
            _timer.Enabled = true;
            _timer.AutoReset = repeat;

        }
        public event Action OnElapsed;

        public void ResetTimer()
        {
            _timer.Stop();
            _timer.Start();
        }

        public void StopTimer()
        {
            _timer.Enabled = false;
            _timer.Stop();
        }
        private void NotifyTimerElapsed(Object source, ElapsedEventArgs e)
        {
            OnElapsed?.Invoke();
            // A one-shot timer is stopped here, after the handlers have run.
            if (!_timer.AutoReset)
                _timer.Stop();
        }

    }
}
