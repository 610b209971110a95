/*
 * Lists the two vector modes, Pole and Dip.
 */
namespace DipsData.BearingData;

public enum eVectorMode {
        Pole,
        Dip
}
