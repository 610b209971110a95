/*
 * Defines column objects that read one value per pole from a PoleWithExtraData, plus two wrappers
 * that present any column as numeric or as text. BaseColumnVM holds an untyped getter and raises
 * change notifications for visibility and unit type, and ColumnVM<T> adds a typed getter that can
 * be replaced later. NumericColumnVM and StringIfyingColumnVM hold another column, forward its
 * field name, unit and headers, and convert only the value that GetDataFromPole returns.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsComputeFlow.Data;
using LORRAVIA.CommonCode;
using System.CodeDom.Compiler;

namespace DipsProject;

public static class ColumnHelpers
{
    /// <summary>
    /// Matches on the generic column interface the object implements, so a column counts as numeric
    /// by its declared value type and not by the values it returns; string columns and any other
    /// type give false.
    /// </summary>
    public static bool IsColumnNumeric(IColumnVM col)
    {
        return col switch
        {
            IColumnVM<double?> => true,
            IColumnVM<double> => true,
            IColumnVM<int> => true,
            IColumnVM<int?> => true,
            IColumnVM<float> => true,
            IColumnVM<float?> => true,
            _ => false
        };
    }
}

public class NumericColumnVM : IColumnVM<double?>
{
    #region Factory Method

    /// <summary>
    /// A double? column is returned as is, other numeric columns are wrapped so their values come
    /// out as double?, and everything else gives null; for example an IColumnVM&lt;int&gt; yielding
    /// 3 becomes a wrapper yielding 3.0.
    /// </summary>
    public static IColumnVM<double?>? TryConvertToNumericColumnVM(IColumnVM col)
    {
        if (col is IColumnVM<double?> nullableDouble)
            return nullableDouble;
        else if (col is IColumnVM<double> or IColumnVM<int> or IColumnVM<int?> or IColumnVM<float> or IColumnVM<float?>)
            return new NumericColumnVM(col);
        else // Just a string column, or something else
            return null;
    }
    #endregion

    #region Constructors

    protected NumericColumnVM(IColumnVM colToWrap)
    {
        this.colToWrap = colToWrap;
    }
    #endregion

    #region Fields

    /// <summary>
    /// The wrapped column; metadata and raw values are read from it on every access, so nothing is
    /// cached here.
    /// </summary>
    private IColumnVM colToWrap;
    #endregion
    #region Interface Implementations

    public string FieldName => colToWrap.FieldName;

    public FullDataFormat UnitType => colToWrap.UnitType;

    public string Header => colToWrap.Header;

    public string HeaderNoUnit => colToWrap.HeaderNoUnit;

    public double? GetDataFromPole(PoleWithExtraData pwed)
    {
        // An int 5 or a float 2.5f is converted to double with no format provider, and a raw value
        // that is not IConvertible, such as null, gives null.
        if (colToWrap.GetDataFromPole(pwed) is IConvertible c)
            return c.ToDouble(null);
        else return null;
    }

    /// <summary>
    /// Routes untyped interface calls to the typed version, so callers holding an IColumnVM also
    /// receive the converted double?.
    /// </summary>
    object IColumnVM.GetDataFromPole(PoleWithExtraData pwed)
    {
        return GetDataFromPole(pwed);
    }
    #endregion
}

public class StringIfyingColumnVM(IColumnVM colToWrap) : IColumnVM<string?>
{
    #region Fields

    private readonly IColumnVM columnToWrap = colToWrap;

    /// <summary>
    /// Returned in place of null, Maybe.None and blank strings, so the string view never shows an
    /// empty cell.
    /// </summary>
    public const string NoValue = "[No Value]";
    #endregion
    #region Interface Implementations

    public string FieldName => columnToWrap.FieldName;

    public FullDataFormat UnitType => columnToWrap.UnitType;

    public string Header => columnToWrap.Header;

    public string HeaderNoUnit => columnToWrap.HeaderNoUnit;

    public string? GetDataFromPole(PoleWithExtraData pwed)
    {
        var data = columnToWrap.GetDataFromPole(pwed);
        // CSharpFunctionalExtensions.None is an empty CSharpFunctionalExtensions.Maybe
        if (data is null || CSharpFunctionalExtensions.Maybe.None.Equals(data))
            return NoValue;
        // Whitespace-only text such as "  " also becomes NoValue; any other value uses its own
        // ToString.
        if (data is string s && string.IsNullOrWhiteSpace(s))
            return NoValue;
        return data.ToString();
    }

    object? IColumnVM.GetDataFromPole(PoleWithExtraData pwed)
    {
        return GetDataFromPole(pwed);
    }
    #endregion
}


public abstract partial class BaseColumnVM : ObservableObject, IColumnVM
{
    // Wrapper class around 'object'

    #region Constructors

    protected BaseColumnVM(string fieldName, FullDataFormat unitType, bool isVisible, Func<PoleWithExtraData, object> getterFunc)
    {
        FieldName = fieldName;
        UnitType = unitType;
        IsVisible = isVisible;
        this.getterFunc = getterFunc;
    }


    #endregion
    #region Fields

    /// <summary>
    /// Backing field for UnitType, written only through the property so that notifications are
    /// raised.
    /// </summary>
    private FullDataFormat unitType;

    /// <summary>
    /// The toolkit's source generator builds an IsVisible property with change notification from
    /// this field, which is why the class is partial.
    /// </summary>
    [ObservableProperty]
    private bool isVisible;

    private Func<PoleWithExtraData, object> getterFunc;

    #endregion
    #region Properties

    public string FieldName { get; }

    public FullDataFormat UnitType
    {
        get => unitType;
        set
        {
            // Notifies only on a real change, and also notifies Header because Header is computed
            // from UnitType, so bound headers refresh when the unit changes.
            if (!Equals(unitType, value))
            {
                unitType = value;
                OnPropertyChanged(nameof(UnitType));
                OnPropertyChanged(nameof(Header));
            }
        }
    }

    public virtual string Header => LabelHelper.CreateLabelWithUnit((string)UnitType.Descriptor.DataName, UnitType.Format.DataFormat, false);

    public string HeaderNoUnit => (string)UnitType.Descriptor.DataName;
    #endregion
    #region Interface Implementations
    /// <summary>
    /// Invokes the getter passed to the constructor.
    /// </summary>
    public object GetDataFromPole(PoleWithExtraData pwed) => getterFunc.Invoke(pwed);

    #endregion
}

public class ColumnVM<T> : BaseColumnVM, IColumnVM<T>
{
    #region Constructors

    /// <summary>
    /// The base receives a lambda that boxes the typed getter's result, while the typed getter is
    /// also kept here for IColumnVM&lt;T&gt; callers.
    /// </summary>
    public ColumnVM(string fieldName, FullDataFormat unitType, bool isVis,
                                Func<PoleWithExtraData, T> getterFunc) : base(fieldName, unitType, isVis,
                                (pwed) => getterFunc.Invoke(pwed))
    {
        this.getterFunc = getterFunc;
    }

    #endregion
    #region Fields

    private Func<PoleWithExtraData, T> getterFunc;

    #endregion
    #region Methods

    /// <summary>
    /// Replaces the typed getter; reads through the untyped IColumnVM interface use it as well.
    /// </summary>
    public void UpdateGetter(Func<PoleWithExtraData, T> getterFunc)
    {
        this.getterFunc = getterFunc;
    }

    #endregion
    #region Interface Implementations

    public T GetDataFromPole(PoleWithExtraData pwed) => getterFunc.Invoke(pwed);

    /// <summary>
    /// The null-forgiving operator lets a null T pass through the non-nullable object signature as
    /// null.
    /// </summary>
    object IColumnVM.GetDataFromPole(PoleWithExtraData pwed) => GetDataFromPole(pwed)!;

    #endregion
}
