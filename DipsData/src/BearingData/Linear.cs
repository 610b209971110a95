/*
 * Wraps a line bearing given as a trend and plunge; every constructor passes its arguments
 * unchanged to the TrendPlunge base and adds no state.
 */
namespace DipsData.BearingData;

public class Linear : TrendPlunge
{
    public Linear(TrendBearing trendBearing, PlungeBearing plungeBearing) : base(trendBearing, plungeBearing)
    {
    }

    public Linear(TrendPlunge bearing) : base(bearing)
    {
    }

    public Linear(double trend, double plunge) : base(trend, plunge)
    {
    }

    public Linear(FPAngle trend, FPAngle plunge) : base(trend, plunge)
    {
    }
}
