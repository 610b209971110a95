/*
 * Holds a plane as strike and dip angles and converts to and from its pole, whose trend is the
 * strike plus 270 and whose plunge is 90 minus the dip.
 */
namespace DipsData.BearingData;

public class StrikeRightDip : IConvertibleTrendPlungePole
{
    public StrikeRightDip(double strike, double dip)
    {
        FPStrikeR = FPAngle.CreateFromRadians(strike);
        FPDip = FPAngle.CreateFromRadians(dip);
    }

    public StrikeRightDip(FPAngle fpStrike, FPAngle fpDip)
    {
        FPStrikeR = fpStrike;
        FPDip = fpDip;
    }

    public double StrikeR => FPStrikeR.GetValueAsRadians(false);
    
    public FPAngle FPStrikeR { get; }

    public double Dip => FPDip.GetValueAsRadians(false);

    public FPAngle FPDip { get; }
    
    public TrendPlunge GetPoleBearing()
    {
        // Example: strike 30 and dip 40 give pole trend 300 and plunge 50.
        return new TrendPlunge(new TrendBearing(FPStrikeR + FPAngle.ANGLE_270),
            new PlungeBearing(FPAngle.ANGLE_90 - FPDip));
    }
    
    /// <summary>
    /// Adding 90 reverses the 270 added above: pole 300/50 gives strike 390, the same direction as
    /// 30, and dip 40.
    /// </summary>
    public static StrikeRightDip ConstructFromPoleBearing(TrendPlunge poleBearing) => new(poleBearing.FPTrend + FPAngle.ANGLE_90,
        FPAngle.ANGLE_90 - poleBearing.FPPlunge);

}
