// Stands in for DevExpress.Xpf.Editors' ProgressBarEdit and its style settings: a WPF ProgressBar
// that runs as a marquee (indeterminate) while its StyleSettings are marquee settings.
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    public class ProgressBarEdit : ProgressBar
    {
        private ProgressBarStyleSettings _styleSettings = new ProgressBarStyleSettings();

        public ProgressBarStyleSettings StyleSettings
        {
            get => _styleSettings;
            set
            {
                _styleSettings = value ?? new ProgressBarStyleSettings();
                IsIndeterminate = _styleSettings is ProgressBarMarqueeStyleSettings;
            }
        }
    }

    /// <summary>A bar that fills from Minimum to Maximum as Value grows.</summary>
    public class ProgressBarStyleSettings
    {
    }

    /// <summary>A bar that runs continuously, for work of unknown length.</summary>
    public class ProgressBarMarqueeStyleSettings : ProgressBarStyleSettings
    {
    }
}
