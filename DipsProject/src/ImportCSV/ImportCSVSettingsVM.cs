using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CsvHelper;
using LORRAVIA.CommonCode;
using DipsAPI;
using ProtoBuf;
using System.Dynamic;
using System.Collections.Immutable;
using DipsProject.ViewModels;
using System.Reflection.Metadata.Ecma335;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace DipsProject.ImportCSV;

public partial class ImportCSVSettingsVM : ObservableObject, IWizardPageBase
{
    private readonly IDialogLauncher dialogLauncher;
    private readonly Project project;

    #region Template

    /// <summary>
    /// Currently selected template
    /// </summary>
    private ProtoWithName<ImportCSVTemplate> _selectedTemplate;

    /// <summary>
    /// Stored template to apply to new data pages if user selects template.
    /// </summary>
    private ImportCSVTemplate _pendingTemplateToApply;

    /// <summary>
    /// Holds the "None" template member shown when no real templates exist.
    /// </summary>
    private readonly ProtoWithName<ImportCSVTemplate> noneTemplate = new NoneTemplate();

    /// <summary>
    /// Determines whether has new file or using template
    /// </summary>
    private bool _isImportNew;

    #endregion Template

    /// <summary>
    /// Starts in the mode and data type stored in the project's default wizard settings, with no
    /// template pending. The first template is only queued when IsImportNew later changes to false
    /// or a template is picked in "From saved template" mode.
    /// </summary>
    public ImportCSVSettingsVM(IDialogLauncher dialogLauncher, Project project)
    {
        this.dialogLauncher = dialogLauncher;
        this.project = project;

        traverseTypes = ImportCSVTraverseType.List().ToList();
        var defaultSettings = project.DefaultDataFactory.GetDefault<ImportCSVWizardSettings>();

        _isImportNew = defaultSettings.IsImportNew;
        _traverseType = EnumViewModel<eOrientationDataType, OrientationDataTypeVM>.FromEnumValue(defaultSettings.TraverseType);
        _includeSurvey = SurveyDataAvailable(_traverseType);

        // Both branches pick the first entry of savedTemplates, which is a real template when any
        // exist and the "None" entry otherwise, so SelectedTemplate is never null after
        // construction.
        if (HasRealTemplates)
        {
            _selectedTemplate = savedTemplates.First();
            OnPropertyChanged(nameof(SelectedTemplate));
        }
        else
        {
            _selectedTemplate = savedTemplates.FirstOrDefault();
            OnPropertyChanged(nameof(SelectedTemplate));
        }
        // Changing the backing fields directly skips the setters, so nothing is queued here even
        // if the defaults start in "From saved template" mode.
        _pendingTemplateToApply = null;
        UpdateAvailableConventions();
        UpdateSelectedConvention();

    }

    #region templates

    /// <summary>
    /// Determines whether the user is importing a new file or applying a previously saved template.
    /// Setting this to <c>false</c> when a real template is selected queues the template for application
    /// to the data pages via <see cref="ApplyPendingTemplate"/>. Setting it to <c>true</c> clears any
    /// pending template so the pages retain their current settings.
    /// </summary>
    public bool IsImportNew
    {
        get => _isImportNew;
        set
        {
            if (SetProperty(ref _isImportNew, value))
            {
                OnPropertyChanged(nameof(IsImportFromTemplate));
                // Switching to template mode queues the selected template only when it is a real
                // one. "None" leaves the pending template and traverse type unchanged.
                if (!value && _selectedTemplate != null && !(_selectedTemplate is NoneTemplate))
                {
                    SetPendingTemplate(_selectedTemplate.Member);
                }
                else if (value)
                {
                    // Clearing the pending template also resets the traverse type to SpotMapping
                    // through SetPendingTemplate, so the user's earlier choice is not kept.
                    SetPendingTemplate(null);
                }
                RaiseAllSourceFileChanges();
            }
        }
    }

    /// <summary>
    /// Inverse of <see cref="IsImportNew"/>; used for XAML binding so the "Import new file"
    /// and "From saved template" radio buttons stay in sync.
    /// </summary>
    public bool IsImportFromTemplate
    {
        get => !_isImportNew;
        set => IsImportNew = !value;
    }

    /// <summary>
    /// All available templates for the combobox. Contains only a "None" entry when
    /// the project has no saved templates.
    /// </summary>
    public IList<ProtoWithName<ImportCSVTemplate>> savedTemplates
    {
        get
        {
            // A new list is built on every read, so bindings see a fresh instance after each
            // refresh notification, and entries compare by reference rather than by name.
            var templates = project.CSVTemplatesProvider?.Templates;
            if (templates == null || templates.Count == 0)
            {
                // No real templates — just show "None"
                return new List<ProtoWithName<ImportCSVTemplate>> { noneTemplate };
            }

            return templates.ToList();
        }
    }

    /// <summary>
    /// Whether any real (non-"None") templates exist on the project. Used by the XAML combobox
    /// and the "From saved template" radio button <c>IsEnabled</c> binding.
    /// </summary>
    public bool HasRealTemplates => (project.CSVTemplatesProvider?.Templates.Count ?? 0) > 0;

    /// <summary>
    /// The currently selected template in the combobox. 
    /// Setting this also queues the template for application to the data pages when importing from a template.
    /// </summary>
    public ProtoWithName<ImportCSVTemplate> SelectedTemplate
    {
        get => _selectedTemplate;
        set
        {
            // A null is ignored, so a combobox clearing its selection while the list refreshes
            // cannot leave this page without a template.
            if (value != null)
            {
                _selectedTemplate = value;
                OnPropertyChanged(nameof(SelectedTemplate));
                // In "Import new file" mode a selection only updates the combobox. Nothing is
                // queued until the user switches to template mode.
                if (IsImportFromTemplate && !(value is NoneTemplate))
                {
                    SetPendingTemplate(value.Member);
                }
                RaiseAllSourceFileChanges();
            }
        }
    }

    /// <summary>
    /// Opens the template management dialog and refreshes the combobox on close.
    /// </summary>
    [RelayCommand]
    private void EditTemplates()
    {
        CSVTemplateManagementHelper.ShowTemplateManagementDialog(project, dialogLauncher, () =>
        {
            // Refresh the dropdown list after template management closes
            OnPropertyChanged(nameof(savedTemplates));
            OnPropertyChanged(nameof(HasRealTemplates));

            // If no real templates remain, switch to "New file" mode
            if (!HasRealTemplates)
            {
                // The backing field is set directly so the IsImportNew setter does not run, which
                // would otherwise reset the traverse type and pending template before "None" is
                // selected.
                _isImportNew = true;
                OnPropertyChanged(nameof(IsImportNew));
                OnPropertyChanged(nameof(IsImportFromTemplate));
                SelectedTemplate = noneTemplate;
                SetPendingTemplate(null);
                return;
            }

            // If the previously selected template was renamed/deleted via the 
            // "Manage Templates" dialog, note: SelectedTemplate.Equals will false, even if they have the same name, so we have to compare names:
            ProtoWithName<ImportCSVTemplate> matchedTemplate;
            if (_selectedTemplate == null || _selectedTemplate is NoneTemplate)
            {
                matchedTemplate = savedTemplates.First();
            }
            else
            {
                var currentTemplateName = _selectedTemplate.Name;
                var existingMatch = savedTemplates.FirstOrDefault(t => t.Name == currentTemplateName);
                matchedTemplate = existingMatch ?? savedTemplates.First();
            }

            // Clearing the selection and raising a change first makes the combobox drop its old
            // item, because the refreshed list holds new instances that would not match it.
            _selectedTemplate = null;
            OnPropertyChanged(nameof(SelectedTemplate));
            // Goes through the setter so that in template mode the matched template is queued
            // again with the current settings from the reloaded list.
            SelectedTemplate = matchedTemplate;
        });
    }

    #endregion templates




    /// <summary>
    /// Description of the current wizard page.
    /// </summary>
    public string Description => "Import settings";

    public string RequiredInputsString => selectedTraverseType.RequiredInputs;

    /// <summary>
    /// Header text of the current wizard page.
    /// </summary>
    public string Header => "Import Settings";

    /// <summary>
    /// Determines if the Back button is visible. Always false since this is the first page.
    /// </summary>
    public bool CanBack => false;

    /// <summary>
    /// Determines if the Cancel button is visible. Always true since the user can cancel at any time.
    /// </summary>
    public bool CanCancel => true;

    /// <summary>
    /// Determines if the Finish button is visible. Always false since this is not the last page.
    /// </summary>
    public bool CanFinish => false;

    /// <summary>
    /// Determines if the Next button is visible. 
    /// </summary>
    public bool CanNext => true;

    /// <summary>
    /// Determines if the Back button shows on the page. Always false since this is the first page, nothing to go back to.
    /// </summary>
    public bool ShowBack => false;

    /// <summary>
    /// Determines if the Cancel button shows on the page. Always true since the user can cancel at any time.
    /// </summary>
    public bool ShowCancel => true;

    /// <summary>
    /// Determines if the Finish button shows on the page.
    /// </summary>
    public bool ShowFinish => false;

    /// <summary>
    /// Determines if the Next button shows on the page.
    /// </summary>
    public bool ShowNext => true;

    /// <summary>
    /// Special member that a wizard page can use to override which page to go to next.
    /// </summary>
    public object GoToPage { get; set; } = null;

    private List<OrientationConventionVM> _availableOrientationConventions = new();

    public IList<ImportCSVTraverseType> traverseTypes { get; }

    /// <summary>
    /// Generates example data rows for the traverse page.
    /// </summary>
    public IList<ExpandoObject> TraverseSourceFileExample
    {
        get
        {
            // Five example rows are built for the selected data type. The null argument passes no
            // orientation convention.
            return ExampleDataGenerator.GenerateTraverseExampleData(selectedTraverseType.orientationDataType, null, 5); ;
        }
    }

    /// <summary>
    /// Determines whether the additional survey data page should be included.
    /// </summary>
    public bool surveyDataApplicable => SurveyDataAvailable(selectedTraverseType.orientationDataType);

    /// <summary>
    /// Generates example data rows for the survey data page.
    /// </summary>
    public IList<ExpandoObject> SurveyDataSourceFileExample
    {
        get => ExampleDataGenerator.GenerateSurveyExampleData(5);
    }

    /// <summary>
    /// Generates example data rows for the discontinuities data page.
    /// </summary>
    public IList<ExpandoObject> DiscontinuityDataSourceFileExample
    {
        get => selectedTraverseType.GetDiscontinuityExampleData(selectedOrientationConvention, 5);
    }

    /// <summary>
    /// Gets or sets the action that executes when the Traverse type of the current Import is changed by the user.
    /// </summary>
    public Action traverseTypeChanged { get; set; }

    public void RaiseAllPropertyChanges()
    {
        OnPropertyChanged(nameof(selectedTraverseType));
        OnPropertyChanged(nameof(RequiredInputsString));
        OnPropertyChanged(nameof(surveyDataApplicable));
        
        RaiseAllSourceFileChanges();
        // Runs after the example notifications, when GoToPage may already point at the next pages.
        // Any pending template is consumed on the first successful call.
        ApplyPendingTemplate();
    }

    /// <summary>
    /// Stores the template for deferred application to the data pages when importing
    /// from a template. Also updates the traverse type and orientation convention
    /// used for discontinuity example data on this page.
    /// </summary>
    /// <param name="template">The template to store, or <c>null</c> to clear the pending template.</param>
    private void SetPendingTemplate(ImportCSVTemplate template)
    {
        // Only the example preview on this page changes now. The data pages receive the template
        // later in ApplyPendingTemplate, after the wizard has created them.
        _pendingTemplateToApply = template;
        // Update traverse type for DataFileExample (discontinuity example preview)
        _traverseType = template != null
            ? EnumViewModel<eOrientationDataType, OrientationDataTypeVM>.FromEnumValue(template.TraverseType)
            : OrientationDataTypeVM.SpotMapping;
        IncludeSurvey = SurveyDataAvailable(_traverseType);
        UpdateAvailableConventions();
        UpdateSelectedConvention();
        OnPropertyChanged(nameof(selectedTraverseType));
        // Lets the wizard rebuild its page chain for the new traverse type before the template is
        // applied to those pages.
        traverseTypeChanged?.Invoke();
    }

    /// <summary>
    /// Applies the pending template to the data pages (<see cref="ImportCSVTraverseDataVM"/>,
    /// <see cref="ImportCSVDiscontinuitiesDataVM"/>, and optionally <see cref="ImportCSVSurveyDataVM"/>)
    /// once they have been created by the wizard flow.
    /// </summary>
    public void ApplyPendingTemplate()
    {
        if (_pendingTemplateToApply != null)
        {
            // The field is cleared before applying, so a template is applied once per queueing and
            // a re-entrant call does not apply it twice.
            var template = _pendingTemplateToApply;
            _pendingTemplateToApply = null;
            ApplyTemplateToPages(template);
        }
    }

    /// <summary>
    /// Updates existing traverse or discontinuity columns with saved settings from a template.
    /// Matches columns by parameter name and copies the saved settings.
    /// </summary>
    private void ApplyTemplateColumns(
        IEnumerable<CSVColumnSetupVM> existingColumns,
        IEnumerable<CSVColumnSetup> templateColumns)
    {
        foreach (var templateCol in templateColumns)
        {
            // Template columns with no column of the same parameter name on the page are skipped,
            // and page columns the template does not mention keep their settings.
            var existing = existingColumns.FirstOrDefault(c => c.parameterName == templateCol.ParameterName);
            if (existing != null)
            {
                // A clone is passed so that editing a page column never changes the template
                // stored in the project.
                existing.SetModel(Serializer.DeepClone(templateCol));
            }
        }
    }

    /// <summary>
    /// Appends user-defined custom columns from a template onto a column list.
    /// If matching custom columns already exist (e.g. from a prior template application),
    /// updates their settings in place. Otherwise creates new <see cref="CSVColumnSetupVM"/>
    /// instances with <see cref="ExtraDataColumnHandler{T}"/> handlers that read from 
    /// the matching item's <c>CustomRowRawData</c> dictionary.
    /// </summary>
    /// <typeparam name="T">The data type (<see cref="DipsAPI.SurveyData"/> or
    /// <see cref="DipsAPI.DiscontinuityData"/>) that carries <c>CustomRowRawData</c>.</typeparam>
    /// <param name="columns">The target column list to append custom columns to.</param>
    /// <param name="templateCustomColumns">The custom columns from the template to apply.
    /// May be <c>null</c> if the template has no custom columns.</param>
    /// <param name="extraDataSelector">A function that extracts (and initializes if needed)
    /// the <see cref="DipsAPI.CustomRowRawData"/> dictionary from a data item.</param>
    private void ApplyCustomColumns<T>(
        ObservableCollection<CSVColumnSetupVM> columns,
        IEnumerable<CSVColumnSetup> templateCustomColumns,
        Func<T, CustomRowRawData> extraDataSelector)
        where T : class
    {
        // Shared factory so that restored user-defined columns can resolve their
        // handler type when switching between grid columns.
        Func<string, IColumnHandler> factory = name => new ExtraDataColumnHandler<T>(extraDataSelector, name);

        // The factory is built before this check, but it is only used inside the loop, so a
        // template without custom columns leaves the list untouched.
        if (templateCustomColumns == null)
        {
            return;
        }

        foreach (var templateCol in templateCustomColumns)
        {
            // Look for an existing custom column with the same name (user may have already
            // triggered template application, or a different template brought the same column)
            var existing = columns.FirstOrDefault(c =>
                c.parameterName == templateCol.ParameterName && c.isCustom);

            // Reusing a column with the same name keeps the list free of duplicates when a
            // template is applied more than once.
            if (existing != null)
            {
                existing.CustomColumnHandlerFactory = factory;
                existing.SetModel(Serializer.DeepClone(templateCol));
            }
            else
            {
                var clonedModel = Serializer.DeepClone(templateCol);
                var handler = new ExtraDataColumnHandler<T>(extraDataSelector, templateCol.ParameterName);
                var newCol = new CSVColumnSetupVM(clonedModel, isDataTypeEnabled: true, isUnitEnabled: true, handler);
                newCol.isCustom = true;
                newCol.CustomColumnHandlerFactory = factory;
                columns.Add(newCol);
            }
        }
    }

    /// <summary>
    /// Applies a template to the wizard pages. Call this after GoToPage chain is built
    /// for subsequent imports, or earlier if needed.
    /// </summary>
    private void ApplyTemplateToPages(ImportCSVTemplate template)
    {
        // If the wizard has not yet linked the traverse page, the template is dropped, because
        // ApplyPendingTemplate has already cleared it.
        if (GoToPage is not ImportCSVTraverseDataVM traverseVM) return;


        // Apply traverse columns to VM columns
        ApplyTemplateColumns(traverseVM.columns, template.TraverseSettings.Columns);
        ApplyCustomColumns(traverseVM.columns, template.TraverseSettings.CustomColumns, (OrientationDataSet d) => null!);

        // Apply orientation convention
        traverseVM.selectedTraverseFormat = EnumViewModel<eOrientationConvention, OrientationConventionVM>.FromEnumValue(template.TraverseSettings.SelectedTraverseFormat);

        // Apply other traverse settings
        traverseVM.startRow = template.TraverseSettings.FirstRowWithData;
        // A delimiter character that is not among the page's options yields a null selection.
        traverseVM.selectedDelimiter = traverseVM.delimiterOptions.FirstOrDefault(x => x.Character == template.TraverseSettings.Delimiter);
        traverseVM.IncludeXYZ = template.TraverseSettings.IncludeXYZ;
        traverseVM.IncludeComments = template.TraverseSettings.IncludeComments;

        // Refresh the DataGrid to show loaded example data
        traverseVM.DataGridUpdate();

        // Apply survey data if applicable

        if (SurveyDataAvailable(EnumViewModel<eOrientationDataType, OrientationDataTypeVM>.FromEnumValue(template.TraverseType)) && traverseVM.GoToPage is ImportCSVSurveyDataVM surveyVM)
        {
            ApplyTemplateColumns(surveyVM.columns, template.SurveySettings.Columns);
            ApplyCustomColumns(surveyVM.columns, template.SurveySettings.CustomColumns, (SurveyData d) => d.ExtraData ??= new CustomRowRawData());
            surveyVM.startRow = template.SurveySettings.FirstRowWithData;
            surveyVM.selectedDelimiter = surveyVM.delimiterOptions.FirstOrDefault(x => x.Character == template.SurveySettings.Delimiter);
            // The desurvey option is matched by display name, so a name not in AllOptions leaves
            // it null.
            surveyVM.selectedDesurveyOption = DeSurveyOptionVM.AllOptions.FirstOrDefault(x => x.DisplayName == template.SurveySettings.SelectedDesurveyOptionName);
            surveyVM.DataGridUpdate();
        }

        // Apply discontinuity data:
        var discVM = traverseVM.GoToPage as ImportCSVDiscontinuitiesDataVM;
        // Or find it in survey chain
        if (discVM == null && SurveyDataAvailable(EnumViewModel<eOrientationDataType, OrientationDataTypeVM>.FromEnumValue(template.TraverseType)))
        {
            discVM = (traverseVM.GoToPage as ImportCSVSurveyDataVM)?.GoToPage as ImportCSVDiscontinuitiesDataVM;
        }

        if (discVM != null)
        {
            ApplyTemplateColumns(discVM.columns, template.DiscontinuitiesSettings.Columns);
            ApplyCustomColumns(discVM.columns, template.DiscontinuitiesSettings.CustomColumns, (DiscontinuityData d) => d.ExtraData ??= new CustomRowRawData());
            discVM.selectedOrientationConvention = EnumViewModel<eOrientationConvention, OrientationConventionVM>.FromEnumValue(template.DiscontinuitiesSettings.SelectedOrientationConvention);
            discVM.startRow = template.DiscontinuitiesSettings.FirstRowWithData;
            discVM.selectedDelimiter = discVM.delimiterOptions.FirstOrDefault(x => x.Character == template.DiscontinuitiesSettings.Delimiter);
            discVM.IncludeXYZ = template.DiscontinuitiesSettings.IncludeXYZ;
            discVM.IncludeQuantity = template.DiscontinuitiesSettings.IncludeQuantity;
            discVM.IncludePersistence = template.DiscontinuitiesSettings.IncludePersistence;
            discVM.DataGridUpdate();
        }
    }

    /// <summary>
    /// Raises notifications for the source file examples.
    /// </summary>
    private void RaiseAllSourceFileChanges()
    {
        OnPropertyChanged(nameof(TraverseSourceFileExample));
        OnPropertyChanged(nameof(SurveyDataSourceFileExample));
        OnPropertyChanged(nameof(DiscontinuityDataSourceFileExample));
    }

    public IList<OrientationConventionVM> AvailableOrientationConventions
    {
        get => _availableOrientationConventions;
        private set
        {
            // The incoming sequence is copied so that later changes to the caller's list do not
            // change the bound options.
            _availableOrientationConventions = value.ToList();
            OnPropertyChanged(nameof(AvailableOrientationConventions));
            OnPropertyChanged(nameof(HasOrientationConventions));
        }
    }

    /// <summary>
    /// Updates <see cref="AvailableOrientationConventions"/> based on current <see cref="_traverseType"/>.
    /// Call this whenever TraverseType is set or loaded from settings.
    /// </summary>
    private void UpdateAvailableConventions()
    {
        var conventions = selectedTraverseType.orientationDataType.ConventionsForDiscontinuity
            .Select(e => EnumViewModel<eOrientationConvention, OrientationConventionVM>.FromEnumValue(e.enumValue))
            .ToList();
        AvailableOrientationConventions = conventions;
    }

    /// <summary>
    /// Determines if there are any orientation convention for orientation data convention (to visually disable the datagrid if no conventions)
    /// </summary>
    public bool HasOrientationConventions => AvailableOrientationConventions.Any();

    /// <summary>
    /// Gets or sets the selected orientation convention (e.g., Dips and Directions, Plunge/Bearing).
    /// </summary>
    public OrientationConventionVM selectedOrientationConvention
    {
        get => _selectedOrientationConvention;
        set
        {
            if (SetProperty(ref _selectedOrientationConvention, value))
            {
                OnPropertyChanged(nameof(DiscontinuityDataSourceFileExample));
            }
        }
    }

    /// <summary>
    /// Sets the default orientation convention based on the selected orientation data type.
    /// </summary>
    private void UpdateSelectedConvention()
    {
        if (selectedTraverseType.orientationDataType.DefaultDiscontinuityConvention is { } defaultEnum)
        {
            // Must run after UpdateAvailableConventions, since the default is searched in the new
            // list. A default not in that list gives null.
            selectedOrientationConvention = _availableOrientationConventions
                .FirstOrDefault(c => c.enumValue == defaultEnum);
        }
        else
        {
            selectedOrientationConvention = null;
        }
    }

    /// <summary>
    /// Only curved borehole types, oriented core and televiewer, carry a survey page.
    /// </summary>
    public static bool SurveyDataAvailable(OrientationDataTypeVM orientationDataType) => orientationDataType == OrientationDataTypeVM.CurvedBoreholeOrientedCore || orientationDataType == OrientationDataTypeVM.CurvedBoreholeTeleviewer;

    private bool _includeSurvey;
    public bool IncludeSurvey
    {
        get => _includeSurvey;
        set=> SetProperty(ref _includeSurvey, value);
    }

    public ImportCSVTraverseType selectedTraverseType
    {
        // First throws if _traverseType is not one of traverseTypes, so every value assigned to
        // the field must come from that list.
        get { return traverseTypes.First(x => x.orientationDataType == _traverseType); }
        set
        {
            _traverseType = value.orientationDataType;
            IncludeSurvey = SurveyDataAvailable(_traverseType);
            UpdateAvailableConventions();
            UpdateSelectedConvention();
            traverseTypeChanged?.Invoke();
        }
    }

    private OrientationDataTypeVM _traverseType;

    private OrientationConventionVM _selectedOrientationConvention;
}
