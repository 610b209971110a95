using System;

namespace LORRAVIA.CommonCode.CheckForUpdates
{
    /// <summary>
    /// How long to wait before offering an update again.
    /// </summary>
    public class NotifyTime
    {
        public static NotifyTime Day1 { get; } = new NotifyTime("1 day", TimeSpan.FromDays(1));

        private NotifyTime(string name, TimeSpan time)
        {
            Name = name;
            Time = time;
        }

        public string Name { get; }

        public TimeSpan Time { get; }
    }
}
