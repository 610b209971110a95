/*
 * Exposes one read-only distance value for implementing types to report.
 */
namespace DipsData.BearingData;

public interface IDistance {
        double Distance { get; }
}
