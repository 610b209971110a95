/*
 * Wraps one XYSeriesOptions object for a property grid. Each property reads the model directly and
 * writes through SetProperty, which stores the value and raises change notifications only when it
 * differs from the current one. The DisplayName attributes give the labels the grid shows.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;
using System.Drawing;

namespace LORRAVIA.Charting
{
    /// <summary>
    /// How one series is drawn: its name in the legend, its colour and its markers.
    /// </summary>
    public class XYSeriesOptionsViewModel : ObservableObject
    {
        private readonly XYSeriesOptions model;

        public XYSeriesOptionsViewModel(XYSeriesOptions model)
        {
            this.model = model;
        }

        [DisplayName("Name")]
        public string SeriesName
        {
            get => model.SeriesName;
            set => SetProperty(model.SeriesName, value, model, (m, v) => m.SeriesName = v);
        }

        [DisplayName("Color")]
        public Color Color
        {
            get => model.Color;
            set => SetProperty(model.Color, value, model, (m, v) => m.Color = v);
        }

        [DisplayName("Show Markers")]
        public bool ShowMarkers
        {
            get => model.ShowMarkers;
            set => SetProperty(model.ShowMarkers, value, model, (m, v) => m.ShowMarkers = v);
        }

        [DisplayName("Marker")]
        public MarkerType MarkerType
        {
            get => model.MarkerType;
            // MarkerType values compare by reference, so choosing the same marker instance again
            // raises no event.
            set => SetProperty(model.MarkerType, value, model, (m, v) => m.MarkerType = v);
        }
    }
}
