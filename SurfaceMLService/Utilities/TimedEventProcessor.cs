/*
 * Runs a given action on a dedicated background thread whenever an auto-reset event is signalled,
 * either by callers through TriggerAction or by a System.Threading.Timer whose callback only sets
 * that event. The worker waits on a stop event and the action event. Only the worker invokes the
 * action, so it never runs on the timer's pool thread and runs never overlap. Dispose signals the
 * stop event, waits briefly for the worker, then disposes the timer.
 */
using System;
using System.Threading;
using System.Diagnostics;

namespace SurfaceMLService.Utilities
{
    public class TimedEventProcessor : IDisposable
    {
        private bool _disposed;

        private Timer eventTimer;
        private Thread eventHandlerThread;
        private int eventTimerPeriodMs;
        /// <summary>
        /// Auto-reset, so several signals that arrive before the worker wakes collapse into one run
        /// of the action.
        /// </summary>
        private AutoResetEvent doActionEvent;
        private AutoResetEvent stopThreadEvent;

        private Action eventAction;
        
        private bool timerEnabled;

        private const int EventThreadStopWaitMs = 3000;

        public TimedEventProcessor(Action eventAction, string name, bool immediateTrigger = false, int periodMs = Timeout.Infinite)
        {
            this.eventAction = eventAction;

            this.doActionEvent = new AutoResetEvent(false);
            this.stopThreadEvent = new AutoResetEvent(false);

            this.eventTimerPeriodMs = periodMs;

            if (this.eventTimerPeriodMs == Timeout.Infinite)
            {
                this.timerEnabled = false;
            }

            this.eventTimer = new Timer((s) => { this.TimerCallback(); });
            // With the default Timeout.Infinite as both due time and period, the timer exists but
            // never fires until StartTimer or TriggerActionAfterTime gives it a due time.
            this.eventTimer.Change(this.eventTimerPeriodMs, this.eventTimerPeriodMs);

            this.eventHandlerThread = new Thread(this.EventThreadWork);
            this.eventHandlerThread.IsBackground = true;
            this.eventHandlerThread.Name = name;
            this.StartThread(immediateTrigger);
        }

        public void TriggerAction()
        {
            this.doActionEvent.Set();
        }

        public void TriggerActionAfterTime(int periodMs)
        {
            // Fires once after periodMs, then repeats at the stored period; e.g. 100 with a stored
            // 5000 ticks at 100 ms, then every 5 s.
            this.eventTimer?.Change(periodMs, this.eventTimerPeriodMs);
        }

        public void StopTimer()
        {
            this.timerEnabled = false;
            this.eventTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void StartTimer(bool immediateTrigger = false)
        {
            this.timerEnabled = true;
            this.eventTimer?.Change(immediateTrigger ? 0 : this.eventTimerPeriodMs, this.eventTimerPeriodMs);
        }

        public void StopThread()
        {
            this.stopThreadEvent.Set();
        }

        public void StartThread(bool immediateTrigger = false)
        {
            Trace.WriteLine("Starting TimedEventProcessor Thread: " + this.eventHandlerThread.Name);
            // Clears stale signals so an earlier StopThread does not end the new loop at once, and
            // keeps a trigger pending only on request.
            this.stopThreadEvent.Reset();
            if (immediateTrigger)
            {
                this.doActionEvent.Set();
            }
            else
            {
                this.doActionEvent.Reset();
            }
            // Thread.Start throws on a thread that was already started; the exception is only
            // logged, so a stopped worker is not started again.
            try
            {
                this.eventHandlerThread.Start();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        private void EventThreadWork()
        {
            WaitHandle[] eventHandles = { this.stopThreadEvent, this.doActionEvent };
            while (true)
            {
                // When both events are set, WaitAny returns the lowest index, so a stop request
                // wins over a pending action.
                var eventIndex = WaitHandle.WaitAny(eventHandles);
                
                if (eventIndex == 0) // Requested to Stop the thread
                {
                    Trace.WriteLine("Stopping TimedEventProcessor Thread: " + this.eventHandlerThread.Name);
                    break;
                }
                else if (eventIndex == 1) // Requested the timed Action to occur
                {
                    if (this.timerEnabled)
                    {
                        // Restarts the countdown so the next tick comes one full period after this
                        // run begins; with a 5000 ms period and a manual trigger at 2 s, the next
                        // tick moves to 7 s.
                        this.eventTimer?.Change(this.eventTimerPeriodMs, this.eventTimerPeriodMs);
                    }

                    try
                    {
                        // Exceptions from the action are logged and the loop keeps waiting, so one
                        // failure does not end the thread.
                        this.eventAction?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                    }
                }
            }
            // int.MaxValue ms is about 24.8 days, so once the loop exits the timer effectively
            // stops firing.
            this.eventTimer?.Change(int.MaxValue, int.MaxValue);
        }

        private void TimerCallback()
        {
            this.TriggerAction();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                this.StopThread();
                this.eventHandlerThread.Join(EventThreadStopWaitMs);
                this.eventTimer?.Change(int.MaxValue, int.MaxValue);
                this.eventTimer?.Dispose();

                this._disposed = true;
            }
        }

    }
}
