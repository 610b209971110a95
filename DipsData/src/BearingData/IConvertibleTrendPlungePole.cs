/*
 * Lets a type report its pole orientation as a trend and plunge.
 */
namespace DipsData.BearingData;

public interface IConvertibleTrendPlungePole {
        TrendPlunge GetPoleBearing();
}
