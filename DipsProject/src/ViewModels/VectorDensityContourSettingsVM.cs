/*
 * Edits vector-density contour settings through a validating base class that works on an edit
 * copy. Density distribution is chosen from enum-backed option objects and stored as the enum
 * value. The count circle size is written through to the edit copy only when it changes.
 */
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode.Validation;

namespace DipsProject.ViewModels;

public class VectorDensityContourSettingsVM : ValidateableVMBase<VectorDensityContourSettings>
{
    public VectorDensityContourSettingsVM(VectorDensityContourSettings model)
        : base(model, VectorDensityContourSettingsValidator.Instance) { }

    public IEnumerable<DensityDistributionVM> DensityDistributions => EnumViewModel<eDensityDistribution, DensityDistributionVM>.AllOptions;
    public DensityDistributionVM SelectedDensityDistribution
    {
        // The enum stored in the edit copy is mapped back to its option object, so the view's
        // selection always matches the model.
        get => EnumViewModel<eDensityDistribution, DensityDistributionVM>.FromEnumValue(editCopy.DensityDistribution);
        set
        {
            SetProperty(editCopy.DensityDistribution, value.enumValue, editCopy, (m, v) => m.DensityDistribution = v);
        }
    }

    /// <summary>
    /// The attribute names the model property, CountCircleSizePercent, so this property's
    /// validation comes from the model's own rules.
    /// </summary>
    [UseModelValidationRules(nameof(VectorDensityContourSettings.CountCircleSizePercent))]
    public double CountCircleSizePercent
    {
        get => editCopy.CountCircleSizePercent;
        set
        {
            SetProperty(editCopy.CountCircleSizePercent, value, editCopy, (m, v) => m.CountCircleSizePercent = v);
        }
    }

    public class DensityDistributionVM : EnumViewModel<eDensityDistribution, DensityDistributionVM>
    {
        /// <summary>
        /// Fisher and Schmidt are the two distributions declared here, each with the label the view
        /// shows.
        /// </summary>
        public static readonly DensityDistributionVM Fisher = new(eDensityDistribution.Fisher, "Fisher");
        public static readonly DensityDistributionVM Schmidt = new(eDensityDistribution.Schmidt, "Schmidt");

        protected DensityDistributionVM(eDensityDistribution enumValue, string displayName)
            : base(enumValue, displayName) { }

        protected override DensityDistributionVM convertToSelf() => this;
    }

    /// <summary>
    /// This declares an InverseDistance option with the same label as the one in the quantitative
    /// settings.
    /// </summary>
    public class InterpolationTypeVM : EnumViewModel<eInterpolation, InterpolationTypeVM>
    {
        public static readonly InterpolationTypeVM InverseDistance = new(eInterpolation.InverseDistance, "Inverse Distance");

        protected InterpolationTypeVM(eInterpolation enumValue, string displayName) : base(enumValue, displayName) { }

        protected override InterpolationTypeVM convertToSelf() => this;
    }
}
