/*
 * Times named events with one stopwatch and keeps every measured duration in milliseconds, grouped
 * by event name. Start ends any running event, recording its time, then restarts the clock under
 * the new name. Stop records the current run, and Report stops the clock and turns the stored
 * lists into per-name seconds plus a total. Only one event is timed at a time.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace LORRAVIA.CommonCode
{
    public class Benchmark : Stopwatch, IBenchmark
    {   
        private string _event_name;
        /// <summary>
        /// Maps each event name to all of its recorded durations in milliseconds; repeated runs
        /// under one name append to the same list.
        /// </summary>
        private Dictionary<string, List<long>> _event_time;
        public Benchmark()
        {
            this._event_name = "";
            this._event_time = new Dictionary<string, List<long>>();
        }

        private void start_event(string event_name = "")
        {
            this._event_name = event_name;
            base.Reset();
            base.Start();
        }
        /// <summary>
        /// Declared with new, so a call made through a Stopwatch-typed reference runs the base Stop
        /// and records nothing. Calling it when no event is running adds nothing.
        /// </summary>
        public new void Stop()
        {
            if (!this.IsRunning)
                return;
            base.Stop();
            AddEventTime(this._event_name, this.ElapsedMilliseconds);
            this._event_name = "";
        }
        public void Start(string event_name = "")
        {
            if(this.IsRunning)
                Stop();

            start_event(event_name);
        }
        public string Report(bool show_window = false, bool total_time_only = false)
        {
            Stop();
            var report = "";
            if (this._event_time != null)
            {
                double total_time = 0.0;
                foreach (var kv in this._event_time)
                {
                    
                    var key = kv.Key;
                    if (key == null)
                        continue;
                    var value = kv.Value;
                    if (value == null)
                        continue;
                    // Example: "load" timed twice at 1200 and 300 ms gives 1500 / 1000.0 = 1.5,
                    // listed as "load: 1.5".
                    var sec = value.Sum(tstp => tstp) / 1000.0;
                    report += total_time_only ? "" : key + ": " + sec.ToString() + "\n";
                    total_time += sec;
                }
                report += "Total time " + total_time.ToString() + "\n";
            }

            return report;
        }

        public new void Reset()
        {
            base.Reset();
            this._event_time?.Clear();
        }

        public void AddEventTime(string key, long value)
        {
            // The list for a key is created on its first use.
            if (!this._event_time.TryGetValue(key, out var value_set))
            {
                value_set = new List<long>();
                this._event_time.Add(key, value_set);
            }

            value_set.Add(value);
        }
    }
}
