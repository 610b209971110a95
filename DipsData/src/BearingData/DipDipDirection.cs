namespace DipsData.BearingData;

public class DipDipDirection : IConvertibleTrendPlungePole
{
    public DipDipDirection(double dip, double dipDirection)
    {
        FPDipDirection = FPAngle.CreateFromRadians(dipDirection);
        FPDip = FPAngle.CreateFromRadians(dip);
    }

    public DipDipDirection(FPAngle dip, FPAngle dipDirection)
    {
        FPDipDirection = dipDirection;
        FPDip = dip;
    }

    /// <summary>
    /// Angles are stored as FPAngle and exposed as normalised radians.
    /// </summary>
    public double DipDirection => FPDipDirection.GetValueAsRadians(false);

    public FPAngle FPDipDirection { get; }

    public double Dip => FPDip.GetValueAsRadians(false);

    public FPAngle FPDip { get; }
    
    public TrendPlunge GetPoleBearing()
    {
        // The pole points opposite the dip direction and plunges at 90° minus dip; dip 30° toward
        // 090° gives a pole trending 270° plunging 60°.
        return new TrendPlunge(new TrendBearing(FPDipDirection + FPAngle.ANGLE_180),
            new PlungeBearing(FPAngle.ANGLE_90 - FPDip));
    }

    /// <summary>
    /// Inverse of GetPoleBearing.
    /// </summary>
    public static DipDipDirection ConstructFromPoleBearing(TrendPlunge poleBearing) => new(FPAngle.ANGLE_90 - poleBearing.FPPlunge,
        poleBearing.FPTrend - FPAngle.ANGLE_180);

    /// <summary>
    /// Samples a plane whose pole lies at a Fisher-distributed cone angle around the mean pole;
    /// larger fisherK gives tighter scatter.
    /// </summary>
    public static DipDipDirection GenerateRandomFisherPlane(Random random, double meanDip, double meanDipDirection,
        double fisherK)
    {
        // Generate rotational matrix about the pole to the mean pole.
        double[,] gsr = new double[3, 3];
        double[] malla = new double[3];
        double[] mallb = new double[3];
        double malld, mdd, di = 0.0;

        // Loop until we have a valid value for cos(cone) assigned to di
        var validCone = false;
        while (!validCone)
        {
            var randDouble = random.NextDouble();
            // NextDouble lies in [0, 1), so cone lies in (0, 1] and Log(cone) is at most 0, giving
            // di no greater than 1.
            var cone = 1.0 - randDouble;
            // Make sure that cone has a valid value for using in Log
            if (cone > 0)
            {
                // di is the cosine of the cone angle; draws below -1 occur for small fisherK and
                // are redrawn.
                di = ((Math.Log(cone)) / fisherK) + 1.0;

                // Make sure di is a valid value for Acos below.
                if (di >= -1 && di <= 1)
                    validCone = true;
            }
        }

        // Cone angle of final pole, measured from mean pole
        var cone2 = Math.Acos(di);
        // Generate a random clock angle to rotate about mean pole
        var clock = random.NextDouble() * 2.0 * Math.PI;

        //
        // Now, rotate the pole by generating random clock and cone angles in the stereonet.
        //
        var psi = meanDipDirection + Math.PI;
        // psi is the mean pole's trend, kept within one turn.
        if (psi > (2 * Math.PI))
        {
            psi -= 2.0 * Math.PI;
        }

        // omeg1 is the mean pole's plunge.
        var omeg1 = (Math.PI / 2.0) - meanDip;

        // Generate rotation matrix.  Dip direction about z-axis, dip about
        // x-axis.

        // col vector 1
        gsr[0, 0] = Math.Cos(psi + (Math.PI / 2.0));
        gsr[0, 1] = Math.Sin(omeg1) * Math.Cos(psi + Math.PI);
        gsr[0, 2] = Math.Cos(omeg1) * Math.Cos(psi);

        // col vector 2
        gsr[1, 0] = Math.Sin(psi + (Math.PI / 2.0));
        gsr[1, 1] = Math.Sin(omeg1) * Math.Sin(psi + Math.PI);
        gsr[1, 2] = Math.Cos(omeg1) * Math.Sin(psi);

        // col vector 3
        gsr[2, 0] = 0.0;
        gsr[2, 1] = Math.Cos(omeg1);
        gsr[2, 2] = Math.Sin(omeg1);

        // Direction vector relative to the mean pole.
        malla[0] = Math.Cos(clock) * Math.Sin(cone2);
        malla[1] = Math.Sin(clock) * Math.Sin(cone2);
        malla[2] = Math.Cos(cone2);

        // Multiply gsr matrix by malla output vector to get new pole.
        for (var i = 0; i < 3; i++)
        {
            mallb[i] = 0.0;
            for (var j = 0; j < 3; j++)
                mallb[i] += gsr[i, j] * malla[j];
        }

        //
        // Convert from pole coordinates to dip, dip direction coordinates.
        //
        double dd, dip;

        // Check for singularity
        malld = Math.Asin(mallb[2]);
        // Exact equality to π/2 is the straight-up pole, where Atan2 has no defined direction.
        if (malld != (Math.PI * 0.5))
        {
            dd = Math.Atan2(mallb[1], mallb[0]);

            // Only values below π get π added here; a second π may be added below for upward
            // poles.
            if (dd < Math.PI)
                dd += Math.PI;
        }
        else
        {
            dd = 0.0;
        }

        // Check for dip > 90 degrees (2 points)
        if (malld < 0.0)
        {
            // A negative result means the pole points upward; flipping it to the lower hemisphere
            // also turns the direction by π.
            malld = -1.0 * malld;
            dd += Math.PI;
        }

        // Limit dip direction to (0, 2 PI)
        if (dd > (2 * Math.PI))
            dd -= (2 * Math.PI);

        // Convert from pole bearing to dip, dip direction bearing
        dip = 0.5 * Math.PI - malld;
        // Returned as dip and dip direction, the order the constructor takes.
        mdd = dd;


        return new DipDipDirection(dip, mdd);
    }
}
