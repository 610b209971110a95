
/*
 * Defines a fixed set of seven view-model values, each pairing an eStatisticalDistributions member
 * with the text shown for it. The constructor is protected, so outside code uses these shared
 * instances. convertToSelf returns the instance itself because it already has the needed type.
 */
using DipsAPI;

namespace DipsProject.ViewModels;

public class StatisticalDistributionsVM : EnumViewModel<eStatisticalDistributions, StatisticalDistributionsVM> {

    /// <summary>
    /// Each instance is created once when the class initializes and is shared by every user.
    /// </summary>
    public static readonly StatisticalDistributionsVM Normal = new(eStatisticalDistributions.Normal, "Normal");
    public static readonly StatisticalDistributionsVM Uniform = new(eStatisticalDistributions.Uniform, "Uniform");
    public static readonly StatisticalDistributionsVM Triangular = new(eStatisticalDistributions.Triangular, "Triangular");
    public static readonly StatisticalDistributionsVM Beta = new(eStatisticalDistributions.Beta, "Beta");
    public static readonly StatisticalDistributionsVM Exponential = new(eStatisticalDistributions.Exponential, "Exponential");
    public static readonly StatisticalDistributionsVM Lognormal = new(eStatisticalDistributions.Lognormal, "Lognormal");
    public static readonly StatisticalDistributionsVM Gamma = new(eStatisticalDistributions.Gamma, "Gamma");

    protected StatisticalDistributionsVM(eStatisticalDistributions enumValue, string displayName) : base(enumValue, displayName) { }

    protected override StatisticalDistributionsVM convertToSelf() {
        return this;
    }
}
