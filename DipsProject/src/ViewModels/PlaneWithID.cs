/*
 * Pairs a plane, rebuilt from its trend and plunge by cast, with a settable string ID.
 */
using DipsData.BearingData;
using DipsData.FeatureAnalysis;

namespace DipsProject.ViewModels;

public class PlaneWithID : Plane
{
  public PlaneWithID(string id, Plane plane)
    : base((TrendPlunge)plane)
  {
    ID = id;
  }

  public string ID { get; set; }
}
