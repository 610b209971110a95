/*
 * Lets the user choose one of three contour types and edit the settings for that type. Each type
 * has its own settings VM, built once, so switching between types keeps the edits made to each.
 * Three bool properties act as a radio group over the single ContourType value. OK validates only
 * the selected type's settings and shows an error box instead of closing when validation fails.
 */
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsData;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

public class ContourDataDialogVM : DialogViewModelBase, IOkCancelDialogViewModel
{
    /// <summary>
    /// A public field raises no change notification, so the view only updates when it is changed
    /// through the bool properties below.
    /// </summary>
    public eContourType ContourType;
    /// <summary>
    /// The launcher is requested through the default messenger when the object is created; reading
    /// Response throws if no recipient has replied.
    /// </summary>
    private readonly IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;

    public ContourDataDialogVM(eContourType type, VectorDensityContourSettings poleContourSettings,
        VectorDensityContourSettings intersectionContourSettings, QuantitativeContourSettings quantitativeContourSettings, IProvideColumnData columnData)
    {
        ContourType = type;

        PoleVectorDensityVM = new VectorDensityContourSettingsVM(poleContourSettings);
        IntersectionVectorDensityVM = new VectorDensityContourSettingsVM(intersectionContourSettings);
        QuantitativeVM = new QuantitativeContourSettingsVM(quantitativeContourSettings, columnData);
        showHelpButton = true;
    }

    public override string DefaultTitle => "Edit Contour Data";

    public VectorDensityContourSettingsVM PoleVectorDensityVM { get; }
    public VectorDensityContourSettingsVM IntersectionVectorDensityVM { get; }
    public QuantitativeContourSettingsVM QuantitativeVM { get; }

    public bool IsPoleVectorDensity
    {
        get => ContourType == eContourType.PoleVectorDensity;
        set
        {
            // Setting false does nothing, because a radio group deselects an option by selecting
            // another. The other two getters are derived from ContourType, so all three are
            // announced. For example, after IsQuantitative is set true, IsPoleVectorDensity reads
            // false.
            if (value)
            {
                ContourType = eContourType.PoleVectorDensity;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsIntersectionVectorDensity));
                OnPropertyChanged(nameof(IsQuantitative));
            }
        }
    }
    public bool IsIntersectionVectorDensity
    {
        get => ContourType == eContourType.IntersectionVectorDensity;
        set
        {
            if (value)
            {
                ContourType = eContourType.IntersectionVectorDensity;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsPoleVectorDensity));
                OnPropertyChanged(nameof(IsQuantitative));
            }
        }
    }
    public bool IsQuantitative
    {
        get => ContourType == eContourType.QuantitativeContour;
        set
        {
            if (value)
            {
                ContourType = eContourType.QuantitativeContour;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsPoleVectorDensity));
                OnPropertyChanged(nameof(IsIntersectionVectorDensity));
            }
        }
    }


    public override void OkayAction()
    {
        // Any ContourType other than the two vector-density types falls through to quantitative
        // validation.
        var results = IsPoleVectorDensity
            ? PoleVectorDensityVM.RunValidateModel()
            : IsIntersectionVectorDensity
                ? IntersectionVectorDensityVM.RunValidateModel()
                : QuantitativeVM.RunValidateModel();

        if (results.IsValid)
        {
            base.OkayAction();
        }
        else
        {
            // The dialog stays open, showing the validation text under the dialog's title.
            dialogLauncher.ShowErrorMessageBox(DefaultTitle, results.ToString());
        }
    }
}
