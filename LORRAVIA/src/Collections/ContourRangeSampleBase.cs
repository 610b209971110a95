namespace LORRAVIA
{
    /// <summary>
    /// One sample of a contour range (of values of type T), with the colour it is drawn in.
    /// </summary>
    public abstract class ContourRangeSampleBase<T>
    {
        public System.Windows.Media.Color SampleColour { get; set; }
    }
}
