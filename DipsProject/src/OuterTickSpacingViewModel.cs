namespace DipsProject;

/// <summary>
/// A closed set of outer tick spacings in degrees; the protected constructor keeps the shown
/// instances as the only values outside subclasses.
/// </summary>
public class OuterTickSpacingViewModel
{
    /// <summary>
    /// Protected constructor, as we only want to allow the following existing spacing options
    /// i.e. the public fields on this class
    /// </summary>
    /// <param name="TickSpacingValue"></param>
    protected OuterTickSpacingViewModel(int TickSpacingValue)
    {
        this.TickSpacingValue = TickSpacingValue;
    }

    /// <summary>
    /// A generic default value - used for parsing null cases etc.
    /// </summary>
    public static OuterTickSpacingViewModel DefaultTickSpacing => _10Degree;

    /// <summary>
    /// https://stackoverflow.com/a/55158722
    /// </summary>
    /// <param name="val"></param>
    /// <returns></returns>
    public static OuterTickSpacingViewModel FromInt(int val)
    {
        //Here we're cheekily using the switch statement as a match, referencing "all" of the class' readonly fields

        return val switch
        {
            1 => _1Degree,
            2 => _2Degree,
            3 => _3Degree,
            5 => _5Degree,
            9 => _9Degree,
            10 => _10Degree,
            15 => _15Degree,
            20 => _20Degree,
            45 => _45Degree,
            90 => _90Degree,
            _ => DefaultTickSpacing
        };
    }

    /// <summary>
    /// A readonly property to loop through all the valid options
    /// Useful for updating dropdown lists - https://stackoverflow.com/a/6893104
    /// Not the most elegant - but I think it'll suffice for the moment
    /// </summary>
    public static IEnumerable<OuterTickSpacingViewModel> AllOptions()
    {
        // This order sets the dropdown order, and each value here should also have a case in
        // FromInt or it will read back as 10.
        yield return _1Degree;
        yield return _2Degree;
        yield return _3Degree;
        yield return _5Degree;
        yield return _9Degree;
        yield return _10Degree;
        yield return _15Degree;
        yield return _20Degree;
        yield return _45Degree;
        yield return _90Degree;
    }

    public static readonly OuterTickSpacingViewModel _1Degree = new OuterTickSpacingViewModel(1);
    public static readonly OuterTickSpacingViewModel _2Degree = new OuterTickSpacingViewModel(2);
    public static readonly OuterTickSpacingViewModel _3Degree = new OuterTickSpacingViewModel(3);
    public static readonly OuterTickSpacingViewModel _5Degree = new OuterTickSpacingViewModel(5);
    public static readonly OuterTickSpacingViewModel _9Degree = new OuterTickSpacingViewModel(9);
    public static readonly OuterTickSpacingViewModel _10Degree = new OuterTickSpacingViewModel(10);
    public static readonly OuterTickSpacingViewModel _15Degree = new OuterTickSpacingViewModel(15);
    public static readonly OuterTickSpacingViewModel _20Degree = new OuterTickSpacingViewModel(20);
    public static readonly OuterTickSpacingViewModel _45Degree = new OuterTickSpacingViewModel(45);
    public static readonly OuterTickSpacingViewModel _90Degree = new OuterTickSpacingViewModel(90);

    /// <summary>
    /// Degrees between outer ticks, written into the model as a plain int.
    /// </summary>
    public int TickSpacingValue { get; }

    /// <summary>
    /// The dropdown shows the bare number, for example "15".
    /// </summary>
    public override string ToString() => TickSpacingValue.ToString();
}
