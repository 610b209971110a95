/*
 * Lets the import pages bind to the survey page's settings model. Each property reads from the
 * model, and writes go through SetProperty, which changes the model field and raises
 * PropertyChanged only when the value differs. ResetModelTo copies a whole settings object into
 * the same model instance and then raises a change for every property, so bound views refresh
 * without the model being swapped. The desurvey option is kept on the model as a display name and
 * is looked up among the known options on every read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsProject.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace DipsProject.ImportCSV
{
    /// <summary>
    /// The survey page's settings, read and written on the shared model.
    /// </summary>
    public class ImportCSVSurveyDataSettingsVM : ObservableObject, IImportCSVSettings
    {
        public ImportCSVSurveyDataSettingsVM(ImportCSVSurveyDataSettings model)
        {
            this.model = model;
        }

        public ImportCSVSurveyDataSettings model { get; private set; }

        /// <summary>
        /// The model instance is kept and its values replaced, because the pages share it.
        /// </summary>
        public void ResetModelTo(ImportCSVSurveyDataSettings newSettings)
        {
            model.Delimiter = newSettings.Delimiter;
            model.FirstRowWithData = newSettings.FirstRowWithData;
            model.DefaultExtractUnits = newSettings.DefaultExtractUnits;
            model.DefaultHeaderExtractionStartRow = newSettings.DefaultHeaderExtractionStartRow;
            // Each column setup is deep-cloned with protobuf, so later edits on the page do not
            // reach newSettings; a null list becomes an empty one.
            model.Columns = (newSettings.Columns ?? new()).Select(x => ProtoBuf.Serializer.DeepClone(x)).ToList();
            model.CustomColumns = (newSettings.CustomColumns ?? new()).Select(x => ProtoBuf.Serializer.DeepClone(x)).ToList();
            model.SelectedDesurveyOptionName = newSettings.SelectedDesurveyOptionName;

            // The notifications come only after every field is copied, so a listener that reads
            // one property already sees the other new values.
            OnPropertyChanged(nameof(selectedDesurveyOption));
            OnPropertyChanged(nameof(delimiter));
            OnPropertyChanged(nameof(columns));
            OnPropertyChanged(nameof(customColumns));
            OnPropertyChanged(nameof(firstRowWithData));
            OnPropertyChanged(nameof(DefaultExtractUnits));
            OnPropertyChanged(nameof(DefaultHeaderExtractionStartRow));
        }

        /// <summary>
        /// Stored by display name; a name that matches no option reads as null.
        /// </summary>
        public DeSurveyOptionVM? selectedDesurveyOption
        {
            get => DeSurveyOptionVM.AllOptions.FirstOrDefault(x => x.DisplayName == model.SelectedDesurveyOptionName);
            // A null option is stored as an empty name.
            set => SetProperty(model.SelectedDesurveyOptionName, value?.DisplayName ?? string.Empty, model, (m, v) => m.SelectedDesurveyOptionName = v);
        }

        public string delimiter
        {
            get => model.Delimiter;
            set => SetProperty(model.Delimiter, value, model, (m, v) => m.Delimiter = v);
        }

        public List<CSVColumnSetup> columns
        {
            // A null list on the model is replaced by a new empty list on first read, so callers
            // can add to it directly; reading can therefore change the model.
            get => model.Columns ?? (model.Columns = new());
            set => SetProperty(model.Columns, value, model, (m, v) => m.Columns = v);
        }

        public List<CSVColumnSetup> customColumns
        {
            // Reading a null list replaces it with a new empty list on the model, as columns does.
            get => model.CustomColumns ?? (model.CustomColumns = new());
            set => SetProperty(model.CustomColumns, value, model, (m, v) => m.CustomColumns = v);
        }

        public int firstRowWithData
        {
            get => model.FirstRowWithData;
            set => SetProperty(model.FirstRowWithData, value, model, (m, v) => m.FirstRowWithData = v);
        }

        public bool DefaultExtractUnits
        {
            get => model.DefaultExtractUnits;
            set => SetProperty(model.DefaultExtractUnits, value, model, (m, v) => m.DefaultExtractUnits = v);
        }

        public int DefaultHeaderExtractionStartRow
        {
            get => model.DefaultHeaderExtractionStartRow;
            set => SetProperty(model.DefaultHeaderExtractionStartRow, value, model, (m, v) => m.DefaultHeaderExtractionStartRow = v);
        }
    }
}
