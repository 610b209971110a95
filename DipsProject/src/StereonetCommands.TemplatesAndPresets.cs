/*
 * Provides the command handlers for stereonet and rosette views: enable checks for the template
 * commands, preset commands that rewrite the active view's preset options, a symbolic options
 * dialog, template saving and a template manager. Each command that changes something first calls
 * OperationManager.SetOperation with a name and later calls SetIdleState. Commands that open a
 * dialog make that idle call in the dialog's Closing handler, so the operation stays active while
 * the dialog is open. Preset commands check whether the active content is a 2D or 3D stereonet
 * view model, pass its PresetOptions through a matching static Apply method, and assign the
 * returned object back. Template commands read from and add to the project's templates provider
 * for that view type, and the rename dialog rejects names that are already taken.
 */
using System;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using LORRAVIA.CommonCode;
using DipsAPI;
using System.Collections.Generic;
using DipsProject.ViewModels;


namespace DipsProject;
public sealed partial class StereonetCommands : CommandList
{
    /// <summary>
    /// Enables loading a 2D template only when four checks pass in order: the app is idle, a
    /// Project is active, the content is a 2D stereonet, and at least one template exists.
    /// </summary>
    public bool CanLoadStereonet2DTemplate()
    {
        if (!IsIdleState())
        {
            return false;
        }

        // The negated type pattern also fails on null, so a missing view or project returns false
        // here without throwing.
        if (avr?.ActiveDocumentView?.Project is not Project project)
        {
            return false;
        }

        if (avr?.ActiveDocumentView.ContentViewModel is not DipsStereonet2DUCViewModel)
        {
            return false;
        }

        // A provider whose Templates collection is empty makes Any() false, so the command stays
        // disabled rather than opening on nothing.
        if (project.Stereonet2DTemplatesProvider is not null && project.Stereonet2DTemplatesProvider.Templates.Any())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Mirrors the 2D check, but against the 3D view model type and the 3D templates provider.
    /// </summary>
    public bool CanLoadStereonet3DTemplate()
    {
        if (!IsIdleState())
        {
            return false;
        }

        if (avr?.ActiveDocumentView?.Project is not Project project)
        {
            return false;
        }

        if (avr?.ActiveDocumentView.ContentViewModel is not DipsStereonet3DUCViewModel)
        {
            return false;
        }

        if (project.Stereonet3DTemplatesProvider is not null && project.Stereonet3DTemplatesProvider.Templates.Any())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same four checks as the stereonet variants, applied to the rosette view model and the
    /// rosette templates provider.
    /// </summary>
    public bool CanLoadRosetteTemplate()
    {
        if (!IsIdleState())
        {
            return false;
        }

        if (avr?.ActiveDocumentView?.Project is not Project project)
        {
            return false;
        }

        if (avr?.ActiveDocumentView.ContentViewModel is not DipsRosetteUCViewModel)
        {
            return false;
        }

        if (project.RosetteTemplatesProvider is not null && project.RosetteTemplatesProvider.Templates.Any())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only when idle and the active content implements IVectorModeSettings with its vector
    /// mode set to Pole. Any content without that interface yields false.
    /// </summary>
    public bool IsIdleStateAndPoleVectorMode()
    {
        if (!IsIdleState())
        {
            return false;
        }

        if (avr?.ActiveDocumentView?.ContentViewModel is not IVectorModeSettings vectorMode)
        {
            return false;
        }

        return vectorMode.VectorMode.Value == eVectorMode.Pole;
    }

    [RelayCommand(CanExecute = nameof(IsIdleState))]
    private void VectorPreset()
    {
        // If the content is neither stereonet type, the operation is set and then cleared with no
        // preset change.
        avr?.OperationManager?.SetOperation(new Operation("Vector preset"));

        if (avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet2DUCViewModel stereonet2D)
        {
            stereonet2D.PresetOptions = ApplyVectorPreset(stereonet2D.PresetOptions);
        }
        else if (avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet3DUCViewModel stereonet3D)
        {
            stereonet3D.PresetOptions = ApplyVectorPreset(stereonet3D.PresetOptions);
        }

        avr?.OperationManager?.SetIdleState();
    }

    /// <summary>
    /// Mutates the given preset in place and returns that same instance. Poles are shown as vectors
    /// without pole planes or vector lines, and contours, intersections, mean-set planes and user
    /// planes are hidden.
    /// </summary>
    public static Stereonet2DPresetOptions ApplyVectorPreset(Stereonet2DPresetOptions preset)
    {
        preset.PoleEntityVisibility.IsVisible = true;
        preset.PoleEntityVisibility.Options.PoleMode = ePoleMode.Vector;
        preset.PoleEntityVisibility.Options.ShowPolePlanes = false;
        preset.PoleEntityVisibility.Options.ShowPoleVectorLines = false;
        preset.ContourEntityVisibility.IsVisible = false;
        preset.IntersectionEntityVisibility.IsVisible = false;
        preset.MeanSetPlaneEntityGroupVisibility = false;
        preset.UserPlaneEntityGroupVisibility = false;

        return preset;
    }

    /// <summary>
    /// Same changes as the 2D overload, applied to the 3D preset type.
    /// </summary>
    public static Stereonet3DPresetOptions ApplyVectorPreset(Stereonet3DPresetOptions preset)
    {
        preset.PoleEntityVisibility.IsVisible = true;
        preset.PoleEntityVisibility.Options.PoleMode = ePoleMode.Vector;
        preset.PoleEntityVisibility.Options.ShowPolePlanes = false;
        preset.PoleEntityVisibility.Options.ShowPoleVectorLines = false;
        preset.ContourEntityVisibility.IsVisible = false;
        preset.IntersectionEntityVisibility.IsVisible = false;
        preset.MeanSetPlaneEntityGroupVisibility = false;
        preset.UserPlaneEntityGroupVisibility = false;

        return preset;
    }

    [RelayCommand(CanExecute = nameof(IsIdleState))]
    private void ContourPreset()
    {
        avr?.OperationManager?.SetOperation(new Operation("Contour preset"));

        if (avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet2DUCViewModel stereonet2D)
        {
            stereonet2D.PresetOptions = ApplyContourPreset(stereonet2D.PresetOptions);
        }
        else if (avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet3DUCViewModel stereonet3D)
        {
            stereonet3D.PresetOptions = ApplyContourPreset(stereonet3D.PresetOptions);
        }

        avr?.OperationManager?.SetIdleState();
    }

    /// <summary>
    /// Shows only pole-vector density contours and hides every other entity group. Pole options are
    /// left as they were, so the pole mode chosen by an earlier preset comes back once poles are
    /// shown again.
    /// </summary>
    public static Stereonet2DPresetOptions ApplyContourPreset(Stereonet2DPresetOptions preset)
    {
        preset.PoleEntityVisibility.IsVisible = false;
        preset.ContourEntityVisibility.IsVisible = true;
        preset.ContourEntityVisibility.ContourType = eContourType.PoleVectorDensity;
        preset.IntersectionEntityVisibility.IsVisible = false;
        preset.MeanSetPlaneEntityGroupVisibility = false;
        preset.UserPlaneEntityGroupVisibility = false;

        return preset;
    }

    /// <summary>
    /// Same changes as the 2D contour overload, applied to the 3D preset type.
    /// </summary>
    public static Stereonet3DPresetOptions ApplyContourPreset(Stereonet3DPresetOptions preset)
    {
        preset.PoleEntityVisibility.IsVisible = false;
        preset.ContourEntityVisibility.IsVisible = true;
        preset.ContourEntityVisibility.ContourType = eContourType.PoleVectorDensity;
        preset.IntersectionEntityVisibility.IsVisible = false;
        preset.MeanSetPlaneEntityGroupVisibility = false;
        preset.UserPlaneEntityGroupVisibility = false;

        return preset;
    }

    [RelayCommand(CanExecute = nameof(IsIdleState))]
    private void MajorPlanesPreset()
    {
        avr?.OperationManager?.SetOperation(new Operation("Major planes preset"));

        if (avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet2DUCViewModel stereonet2D)
        {
            stereonet2D.PresetOptions = ApplyMajorPlanePreset(stereonet2D.PresetOptions);
        }
        else if (avr?.ActiveDocumentView?.ContentViewModel is DipsStereonet3DUCViewModel stereonet3D)
        {
            stereonet3D.PresetOptions = ApplyMajorPlanePreset(stereonet3D.PresetOptions);
        }

        avr?.OperationManager?.SetIdleState();
    }

    /// <summary>
    /// Shows mean-set and user planes only. Contour type and pole options are not touched.
    /// </summary>
    public static Stereonet2DPresetOptions ApplyMajorPlanePreset(Stereonet2DPresetOptions preset)
    {
        preset.PoleEntityVisibility.IsVisible = false;
        preset.ContourEntityVisibility.IsVisible = false;
        preset.IntersectionEntityVisibility.IsVisible = false;
        preset.MeanSetPlaneEntityGroupVisibility = true;
        preset.UserPlaneEntityGroupVisibility = true;

        return preset;
    }

    /// <summary>
    /// Same changes as the 2D major-planes overload, applied to the 3D preset type.
    /// </summary>
    public static Stereonet3DPresetOptions ApplyMajorPlanePreset(Stereonet3DPresetOptions preset)
    {
        preset.PoleEntityVisibility.IsVisible = false;
        preset.ContourEntityVisibility.IsVisible = false;
        preset.IntersectionEntityVisibility.IsVisible = false;
        preset.MeanSetPlaneEntityGroupVisibility = true;
        preset.UserPlaneEntityGroupVisibility = true;

        return preset;
    }

    [RelayCommand(CanExecute = nameof(IsIdleState))]
    private void SymbolicPreset()
    {
        // Acts only on 2D stereonets, so with 3D or rosette content the command does nothing.
        if (avr?.ActiveDocumentView?.Project is not Project)
        {
            return;
        }
        
        if (avr?.ActiveDocumentView.ContentViewModel is DipsStereonet2DUCViewModel stereonet2D)
        {
            var analysisSettings = stereonet2D.stereonet2DView.Value.SymbolicSettings.QualitativeQuantitativeAnalysisSettings;

            // The preset needs a selected column and at least one allocated item. If either is
            // missing, for example an AllocatedItems list with zero entries, the options dialog
            // opens instead so the user can configure the analysis first.
            if (analysisSettings is null || analysisSettings.SelectedColumn is null || analysisSettings.AllocatedItems is null || analysisSettings.AllocatedItems.Count < 1)
            {
                SymbolicOptions();
            }
            else
            {
                avr?.OperationManager?.SetOperation(new Operation("Symbolic preset"));
                stereonet2D.PresetOptions = ApplySymbolicPreset(stereonet2D.PresetOptions);
                avr?.OperationManager?.SetIdleState();
            }
        }
    }

    /// <summary>
    /// Unlike the vector preset, this leaves ShowPoleVectorLines as it was and switches the pole
    /// mode to Symbolic.
    /// </summary>
    public static DipsAPI.Stereonet2DPresetOptions ApplySymbolicPreset(Stereonet2DPresetOptions preset)
    {
        preset.PoleEntityVisibility.IsVisible = true;
        preset.PoleEntityVisibility.Options.PoleMode = ePoleMode.Symbolic;
        preset.PoleEntityVisibility.Options.ShowPolePlanes = false;
        preset.ContourEntityVisibility.IsVisible = false;
        preset.IntersectionEntityVisibility.IsVisible = false;
        preset.MeanSetPlaneEntityGroupVisibility = false;
        preset.UserPlaneEntityGroupVisibility = false;

        return preset;
    }

    [RelayCommand(CanExecute = nameof(IsIdleState))]
    private void SymbolicOptions()
    {
        if (avr?.ActiveDocumentView?.Project is not Project proj) return;
        if (avr?.ActiveDocumentView.ContentViewModel is not DipsStereonet2DUCViewModel stereonet2D) return;

        // The as-cast gives null when the active view is not a DipsDocumentViewModel, and the
        // null-conditional then leaves processedData null as well.
        var docVM = avr?.ActiveDocumentView as DipsDocumentViewModel;
        var processedData = docVM?.processedDataVM;

        avr?.OperationManager?.SetOperation(new Operation("Symbolic options"));

        var analysisSettings = stereonet2D.stereonet2DView.Value.SymbolicSettings.QualitativeQuantitativeAnalysisSettings;
        // Copies the legend symbols into a new list, so adding or removing entries in the dialog
        // does not change the view's own list unless the result is accepted.
        var symbols = new List<SymbolDisplaySetting>(stereonet2D.stereonet2DView.Value.SymbolicSettings.LegendSymbols);
        // The default settings are fetched from the project's factory only when the dialog invokes
        // this delegate, not when the dialog is built.
        Func<SymbolicSettings> defaultSettingsAccessor = () =>
        {
            return proj.DefaultDataFactory.GetDefault<SymbolicSettings>();
        };
        var dialogVM = new SymbolicOptionsDialogVM(analysisSettings, symbols, processedData, processedData.GetAllPoles(), defaultSettingsAccessor, proj.DefaultSymbolicSettings);
        dialogVM.Closing += (o, e) =>
        {
            // On cancel nothing is written, but the idle reset below still runs, so the operation
            // always ends when the dialog closes.
            if (dialogVM.DialogResult)
            {
                // ApplySymbolicPreset mutates the view model's current PresetOptions object and
                // returns it, and that object is then placed on the settings value.
                var newPreset = ApplySymbolicPreset(stereonet2D.PresetOptions);
                var qq = dialogVM.QualQuantVM.GetModel();
                var settings = stereonet2D.stereonet2DView.Value;
                settings.PresetOptions = newPreset;
                settings.SymbolicSettings.QualitativeQuantitativeAnalysisSettings = qq;
                settings.SymbolicSettings.LegendSymbols = dialogVM.GetLegendSymbols();
                // The preset, the analysis settings and the legend symbols are committed together
                // in one state change named "Edit symbolic options".
                stereonet2D.stereonet2DView.SetState(settings).Rename("Edit symbolic options").Do();
            }
            avr?.OperationManager?.SetIdleState();
        };

        // Control returns right after this call, and the dialog's result is handled only in the
        // Closing handler above.
        dialogLauncher.ShowDialog(dialogVM, false, false);
    }

    [RelayCommand(CanExecute = nameof(CanLoadStereonet2DTemplate))]
    private void LoadStereonet2DTemplate()
    {
    }

    [RelayCommand(CanExecute = nameof(CanLoadStereonet3DTemplate))]
    private void LoadStereonet3DTemplate()
    {
    }

    [RelayCommand(CanExecute = nameof(CanLoadRosetteTemplate))]
    private void LoadRosetteTemplate()
    {
    }

    /// <summary>
    /// Saves the active 2D stereonet's current preset as a new named template in the project.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsIdleState))]
    private void SaveStereonet2DTemplate()
    {
        if (avr?.ActiveDocumentView?.Project is not Project proj)
        {
            return;
        }

        if (avr?.ActiveDocumentView.ContentViewModel is not DipsStereonet2DUCViewModel stereonet2D)
        {
            return;
        }

        // Without a provider there is nowhere to store the template, so the command returns before
        // any operation starts.
        if (proj.Stereonet2DTemplatesProvider is null)
        {
            return;
        }

        avr?.OperationManager?.SetOperation(new Operation("Save preset"));

        // The existing names are captured once, when the command runs, and both the default name
        // and the validator below use this snapshot.
        var templateNames = proj.Stereonet2DTemplatesProvider.Templates.Select(x => x.Name).ToList();

        // The validator uses List.Contains with the default string comparison, which is ordinal
        // and case-sensitive. If "View Template" exists, "view template" is still accepted.
        var dialogVM = new RenameDialogVM(
            NameGenerationHelper.GetNextUniqueDefaultName(
                "View Template",
                templateNames),
            name => !templateNames.Contains(name));

        dialogVM.Closing += (o, e) =>
        {
            if (dialogVM.DialogResult)
            {
                // The preset is read when the dialog closes, so it reflects the view state at the
                // moment the user accepts.
                var preset = stereonet2D.stereonet2DView.Value.PresetOptions;

                proj.Stereonet2DTemplatesProvider.Add(new ProtoWithName<Stereonet2DPresetOptions>()
                {
                    Name = dialogVM.Name,
                    Member = preset
                });
            }

            avr?.OperationManager?.SetIdleState();
        };

        dialogLauncher.ShowDialog(dialogVM, false, false);
    }

    /// <summary>
    /// Same flow as the 2D save, using the 3D view and the 3D templates provider.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsIdleState))]
    private void SaveStereonet3DTemplate()
    {
        if (avr?.ActiveDocumentView?.Project is not Project proj)
        {
            return;
        }

        if (avr?.ActiveDocumentView.ContentViewModel is not DipsStereonet3DUCViewModel stereonet3D)
        {
            return;
        }

        if (proj.Stereonet3DTemplatesProvider is null)
        {
            return;
        }

        avr?.OperationManager?.SetOperation(new Operation("Save preset"));

        var templateNames = proj.Stereonet3DTemplatesProvider.Templates.Select(x => x.Name).ToList();

        var dialogVM = new RenameDialogVM(
            NameGenerationHelper.GetNextUniqueDefaultName(
                "View Template",
                templateNames),
            name => !templateNames.Contains(name));

        dialogVM.Closing += (o, e) =>
        {
            if (dialogVM.DialogResult)
            {
                var preset = stereonet3D.stereonet3DView.Value.PresetOptions;

                proj.Stereonet3DTemplatesProvider.Add(new ProtoWithName<Stereonet3DPresetOptions>()
                {
                    Name = dialogVM.Name,
                    Member = preset
                });
            }

            avr?.OperationManager?.SetIdleState();
        };

        dialogLauncher.ShowDialog(dialogVM, false, false);
    }

    /// <summary>
    /// Same flow as the 2D save, using the rosette view and the rosette templates provider.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsIdleState))]
    private void SaveRosetteTemplate()
    {
        if (avr?.ActiveDocumentView?.Project is not Project proj)
        {
            return;
        }

        if (avr?.ActiveDocumentView.ContentViewModel is not DipsRosetteUCViewModel rosette)
        {
            return;
        }

        if (proj.RosetteTemplatesProvider is null)
        {
            return;
        }

        avr?.OperationManager?.SetOperation(new Operation("Save preset"));

        var templateNames = proj.RosetteTemplatesProvider.Templates.Select(x => x.Name).ToList();

        var dialogVM = new RenameDialogVM(
            NameGenerationHelper.GetNextUniqueDefaultName(
                "View Template",
                templateNames),
            name => !templateNames.Contains(name));

        dialogVM.Closing += (o, e) =>
        {
            if (dialogVM.DialogResult)
            {
                var preset = rosette.rosetteView.Value.PresetOptions;

                proj.RosetteTemplatesProvider.Add(new ProtoWithName<RosettePresetOptions>()
                {
                    Name = dialogVM.Name,
                    Member = preset
                });
            }

            avr?.OperationManager?.SetIdleState();
        };

        dialogLauncher.ShowDialog(dialogVM, false, false);
    }

    /// <summary>
    /// Opens a dialog for listing, importing, exporting, removing and replacing 2D templates. Each
    /// change goes straight to the project provider through the callbacks passed in, not when the
    /// dialog closes.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsIdleState))]
    private void Stereonet2DTemplateManager()
    {
        if (avr?.ActiveDocumentView?.Project is not Project proj)
        {
            return;
        }

        // Either failing condition ends the command before the operation starts, so no idle reset
        // is needed on these paths.
        if (avr?.ActiveDocumentView.ContentViewModel is not DipsStereonet2DUCViewModel ||
            proj.Stereonet2DTemplatesProvider is null)
        {
            return;
        }

        avr?.OperationManager?.SetOperation(new Operation("Stereonet 2D preset template manager"));

        // Each template is wrapped in a NameItemModel, and the callbacks cast model.Item back to
        // ProtoWithName before handing it to the provider. The last argument is the file extension
        // passed to the dialog.
        var dialogVM = new TemplateListDialogVM(
            proj.Stereonet2DTemplatesProvider.Templates.Select(x => new NameItemModel<Stereonet2DPresetOptions>(x)),
            filename => new NameItemModel<Stereonet2DPresetOptions>(proj.Stereonet2DTemplatesProvider.ImportFromFile(filename)),
            (model, filename) => proj.Stereonet2DTemplatesProvider.ExportToFile((ProtoWithName<Stereonet2DPresetOptions>)model.Item, filename),
            model => proj.Stereonet2DTemplatesProvider.Remove((ProtoWithName<Stereonet2DPresetOptions>)model.Item),
            (model1, model2) => proj.Stereonet2DTemplatesProvider.Replace((ProtoWithName<Stereonet2DPresetOptions>)model1.Item, (ProtoWithName<Stereonet2DPresetOptions>)model2.Item),
            ".stereonet2dviewtemplate");

        dialogVM.Closing += (o, e) =>
        {
            // All changes have already been applied through the callbacks, so closing only returns
            // the app to idle.
            avr?.OperationManager?.SetIdleState();
        };

        dialogLauncher.ShowDialog(dialogVM, false, false);
    }
}
