using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsProject.DataDescriptors;

namespace DipsProject.ViewModels
{
  /// <summary>
  /// Row view model for one survey record: trend, plunge and distance are fixed properties, while
  /// custom-column values are reached as dynamic members by column name. Each edit is raised, so
  /// the data set knows it was edited.
  /// </summary>
  public class SurveyDataVM : DynamicObject, INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler? PropertyChanged;
    void Edited(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    #region fields

    public CustomRowRawData extraData;

    private double? _trend;
    private double? _plunge;
    private double? _distance;

    private readonly CustomColumnModel ccm;

    #endregion

    #region constructor

    /// <summary>
    /// Writes back into the given SurveyData: a null ExtraData or RawData is replaced on it, and
    /// this row keeps the same ExtraData object, so custom-column edits land in that record.
    /// </summary>
    public SurveyDataVM(SurveyData sData, CustomColumnModel ccm)
    {
      _trend = sData.Orientation.Trend.Degrees;
      _plunge = sData.Orientation.Plunge.Degrees;
      _distance = sData.Distance;

      //if the rawdata is empty 
      sData.ExtraData ??= new CustomRowRawData(); //initializing a new CustomRowRawData
      sData.ExtraData.RawData ??= new Dictionary<int, string>(); //if there is no raw data, initialize it.
      extraData = sData.ExtraData;

      this.ccm = ccm;
    }
    //constructor if we don't have SurveyData
    public SurveyDataVM(CustomColumnModel ccm)
    {
      _trend = null;
      _plunge = null;
      _distance = null;

      // Starts with an empty dictionary so custom-column lookups and writes never meet a null
      // RawData.
      extraData = new CustomRowRawData { RawData = new Dictionary<int, string>() };
      this.ccm = ccm;
    }
    #endregion



    #region properties

    public double? Trend
    {
      get
      {
        return _trend;
      }
      set
      {
        _trend = value;
        Edited(nameof(Trend));
      }
    }

    public double? Plunge
    {
      get
      {
        return _plunge;
      }
      set
      {
        _plunge = value;
        Edited(nameof(Plunge));
      }
    }

    public double? Distance
    {
      get
      {
        return _distance;
      }
      set
      {
        // Negative distances are clamped to zero; null passes through unchanged, since a
        // comparison with null is false.
        _distance = value < 0 ? 0 : value;
        Edited(nameof(Distance));
      }
    }



    /// <summary>
    /// Builds a fresh SurveyData on every read; null trend, plunge or distance become 0, but
    /// ExtraData is shared with this row rather than copied.
    /// </summary>
    public SurveyData sData
    {
      get
      {
        return new SurveyData
        {
          Orientation = new TrendPlunge
          {
            Trend = AngleData.FromDegrees(Trend.GetValueOrDefault()),
            Plunge = AngleData.FromDegrees(Plunge.GetValueOrDefault())
          },
          Distance = Distance.GetValueOrDefault(),
          ExtraData = extraData
        };
      }
    }

    #endregion

    #region dynamic_object_methods
    /// <summary>
    /// Dynamic member names are custom-column names, resolved through the column model against the
    /// raw data dictionary.
    /// </summary>
    public override bool TryGetMember(GetMemberBinder binder, out object result)
    {
      return BindingStyleDynamicObjectCustomDataHelper.TryGetMember(binder.Name, ccm, extraData, out result!);
    }
    public override bool TrySetMember(SetMemberBinder binder, object value)
    {
      if (!BindingStyleDynamicObjectCustomDataHelper.TrySetMember(binder.Name, ccm, extraData, value)) return false;
      Edited(binder.Name);
      return true;
    }
    #endregion
  }

}
