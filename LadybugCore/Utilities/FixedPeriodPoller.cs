/*
 * Runs a poll action at a fixed period on one background thread, which the constructor starts. The
 * public methods change shared state (running, stopped, nextPoll, pauseAt, periodMs) under one
 * lock and pulse it. Run rechecks that state each time it wakes, so a change takes effect at once,
 * not at the next period. PauseInDuration sets a deadline after which Run stops polling and raises
 * Paused. Stop ends the thread for good, and Continue and Reset do nothing after it.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace LadybugCore.Utilities
{
    /// <summary>
    /// Calls an action on its own thread once per period while it runs.
    /// </summary>
    public class FixedPeriodPoller
    {
        private readonly string name;
        private readonly Action poll;
        private readonly Action<Exception> pollError;
        private readonly object sync = new object();
        private readonly Thread thread;
        private int periodMs;
        private bool running;
        private bool stopped;
        /// <summary>
        /// The time the next poll is due; Run sets it one period after each poll starts.
        /// </summary>
        private DateTime nextPoll = DateTime.UtcNow;
        /// <summary>
        /// DateTime.MaxValue means there is no deadline.
        /// </summary>
        private DateTime pauseAt = DateTime.MaxValue;

        /// <summary>
        /// Raised when the duration given to PauseInDuration has run out.
        /// </summary>
        public event Action Paused;

        /// <summary>
        /// This constructor starts paused, so nothing is polled until Continue or Reset(true, ...).
        /// </summary>
        public FixedPeriodPoller(string name, Action poll, int periodMs)
            : this(name, poll, periodMs, true, null)
        {
        }

        /// <param name="startPaused">true: the poller waits for Continue() or Reset(true, ...) before its first poll</param>
        /// <param name="pollError">called with what the poll action throws; null traces it</param>
        public FixedPeriodPoller(string name, Action poll, int periodMs, bool startPaused, Action<Exception> pollError)
        {
            this.name = name;
            this.poll = poll;
            this.periodMs = periodMs;
            this.pollError = pollError;
            running = !startPaused;
            thread = new Thread(Run) { IsBackground = true, Name = name };
            thread.Start();
        }

        public void Continue()
        {
            lock (sync)
            {
                if (running || stopped)
                {
                    return;
                }
                running = true;
                // The first poll after resuming comes at once.
                nextPoll = DateTime.UtcNow;
                Monitor.PulseAll(sync);
            }
        }

        public void Pause()
        {
            lock (sync)
            {
                // Any deadline set by PauseInDuration is kept.
                running = false;
                Monitor.PulseAll(sync);
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                stopped = true;
                running = false;
                Monitor.PulseAll(sync);
            }
        }

        public void SetPolltimeMs(int periodMs)
        {
            lock (sync)
            {
                // Shifts the pending poll by the change in period: with a 1000 ms period and the
                // next poll 800 ms away, a new period of 500 ms brings the poll to 300 ms away. If
                // the shifted time has already passed, the poll comes at once.
                nextPoll = nextPoll.AddMilliseconds(periodMs - this.periodMs);
                this.periodMs = periodMs;
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>
        /// Pauses the poller once the given number of seconds has passed; Int32.MaxValue is no limit.
        /// </summary>
        public void PauseInDuration(int seconds)
        {
            lock (sync)
            {
                pauseAt = seconds == Int32.MaxValue ? DateTime.MaxValue : DateTime.UtcNow.AddSeconds(seconds);
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>
        /// Restarts the period; the next poll comes at once when immediateRetrigger is set.
        /// </summary>
        public void Reset(bool running, bool immediateRetrigger)
        {
            lock (sync)
            {
                if (stopped)
                {
                    return;
                }
                this.running = running;
                nextPoll = immediateRetrigger ? DateTime.UtcNow : DateTime.UtcNow.AddMilliseconds(periodMs);
                Monitor.PulseAll(sync);
            }
        }

        private void Run()
        {
            while (true)
            {
                bool pausedNow = false;
                lock (sync)
                {
                    while (!stopped)
                    {
                        DateTime now = DateTime.UtcNow;
                        // The deadline is checked before the poll, so when both are due the poller
                        // pauses instead of polling. A deadline that passes while paused takes
                        // effect as soon as the poller runs again.
                        if (running && now >= pauseAt)
                        {
                            running = false;
                            pauseAt = DateTime.MaxValue;
                            pausedNow = true;
                            break;
                        }
                        if (running && now >= nextPoll)
                        {
                            break;
                        }
                        if (!running)
                        {
                            Monitor.Wait(sync);
                        }
                        else
                        {
                            DateTime wakeAt = nextPoll < pauseAt ? nextPoll : pauseAt;
                            // Sleeps until the earlier of the next poll and the deadline, for at
                            // least 1 ms and at most the int range; a pulse from any public method
                            // wakes it early to recheck.
                            Monitor.Wait(sync, (int)Math.Min(Math.Max((wakeAt - now).TotalMilliseconds, 1), int.MaxValue));
                        }
                    }
                    if (stopped)
                    {
                        return;
                    }
                    if (!pausedNow)
                    {
                        // Set from the current time before the poll runs, so the period counts
                        // from the start of the poll; a poll longer than the period is followed at
                        // once by the next one.
                        nextPoll = DateTime.UtcNow.AddMilliseconds(periodMs);
                    }
                }

                // Paused and the poll run outside the lock, so a slow handler or poll does not
                // block the public methods.
                if (pausedNow)
                {
                    Paused?.Invoke();
                    continue;
                }

                try
                {
                    poll();
                }
                catch (Exception ex)
                {
                    // An exception from the poll does not end the thread; the next poll keeps its
                    // schedule.
                    if (pollError != null)
                    {
                        pollError(ex);
                    }
                    else
                    {
                        Trace.WriteLine(name + ": poll error: " + ex.Message);
                    }
                }
            }
        }
    }
}
