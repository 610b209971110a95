/*
 * Holds a plane as strike and dip angles and converts to and from its pole, whose trend is the
 * strike plus 90 and whose plunge is 90 minus the dip.
 */
namespace DipsData.BearingData;

public class StrikeLeftDip : IConvertibleTrendPlungePole
{
    public StrikeLeftDip(double strike, double dip)
    {
        FPStrikeL = FPAngle.CreateFromRadians(strike);
        FPDip = FPAngle.CreateFromRadians(dip);
    }

    public StrikeLeftDip(FPAngle fpStrike, FPAngle fpDip)
    {
        FPStrikeL = fpStrike;
        FPDip = fpDip;
    }

    public double StrikeL => FPStrikeL.GetValueAsRadians(false);
    
    public FPAngle FPStrikeL { get; }

    public double Dip => FPDip.GetValueAsRadians(false);

    public FPAngle FPDip { get; }
    
    public TrendPlunge GetPoleBearing()
    {
        // Example: strike 30 and dip 40 give pole trend 120 and plunge 50.
        return new TrendPlunge(new TrendBearing(FPStrikeL + FPAngle.ANGLE_90),
            new PlungeBearing(FPAngle.ANGLE_90 - FPDip));
    }
    
    /// <summary>
    /// Adding 270 reverses the 90 added above: pole 120/50 gives strike 390, the same direction as
    /// 30, and dip 40.
    /// </summary>
    public static StrikeLeftDip ConstructFromPoleBearing(TrendPlunge poleBearing) => new(poleBearing.FPTrend + FPAngle.ANGLE_270,
        FPAngle.ANGLE_90 - poleBearing.FPPlunge);
}
