/*
 * Exposes an ImportCSVTraverseDataSettings model as bindable properties. Each property reads
 * straight from the model and writes through SetProperty, which changes the model field and raises
 * PropertyChanged only when the new value differs. ResetModelTo loads another settings object into
 * this same model instance in place, then raises change notifications so bound views refresh.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsProject.ViewModels;
using ProtoBuf;
using System.Collections.Generic;
using System.Linq;

namespace DipsProject.ImportCSV
{
    public class ImportCSVTraverseDataSettingsVM : ObservableObject, IImportCSVSettings
    {
        public ImportCSVTraverseDataSettingsVM(ImportCSVTraverseDataSettings model)
        {
            this.model = model;
        }

        public ImportCSVTraverseDataSettings model { get; private set; }

        public void ResetModelTo(ImportCSVTraverseDataSettings newSettings)
        {
            //We keep the same model instance and update its values rather than reassigning it, because
            //several window view models share this model.
            model.Delimiter = newSettings.Delimiter;
            model.FirstRowWithData = newSettings.FirstRowWithData;
            model.DefaultExtractUnits = newSettings.DefaultExtractUnits;
            model.DefaultHeaderExtractionStartRow = newSettings.DefaultHeaderExtractionStartRow;
            // Each column is deep-cloned through protobuf so later edits here leave the source
            // settings' column objects untouched; a null list becomes an empty one.
            model.Columns = (newSettings.Columns ?? new()).Select(x => ProtoBuf.Serializer.DeepClone(x)).ToList();
            model.CustomColumns = (newSettings.CustomColumns ?? new()).Select(x => ProtoBuf.Serializer.DeepClone(x)).ToList();
            model.SelectedTraverseFormat = newSettings.SelectedTraverseFormat;
            model.IncludeXYZ = newSettings.IncludeXYZ;
            model.IncludeComments = newSettings.IncludeComments;
            model.IncludeDeclination   = newSettings.IncludeDeclination;

            //you need to notify the changes
            OnPropertyChanged(nameof(selectedTraverseFormat));
            // Notifications cover the properties this class exposes; the include flags are copied
            // to the model but have no property here.
            OnPropertyChanged(nameof(delimiter));
            OnPropertyChanged(nameof(columns));
            OnPropertyChanged(nameof(customColumns));
            OnPropertyChanged(nameof(firstRowWithData));
            OnPropertyChanged(nameof(DefaultExtractUnits));
            OnPropertyChanged(nameof(DefaultHeaderExtractionStartRow));
        }

        public OrientationConventionVM selectedTraverseFormat
        {
            get => OrientationConventionVM.FromEnumValue(model.SelectedTraverseFormat);
            // Setting null stores trend/plunge, so a cleared selection reads back as the
            // trend/plunge convention.
            set => SetProperty(model.SelectedTraverseFormat, value?.enumValue ?? eOrientationConvention.TrendPlungeOrientation, model, (m, v) => m.SelectedTraverseFormat = v);
        }

        public string delimiter
        {
            get => model.Delimiter;
            set => SetProperty(model.Delimiter, value, model, (m, v) => m.Delimiter = v);
        }

        public List<CSVColumnSetup> columns
        {
            // A null list is replaced by a new empty list that is stored on the model, so items
            // added to the returned list persist in the model.
            get => model.Columns ?? (model.Columns = new());
            set => SetProperty(model.Columns, value, model, (m, v) => m.Columns = v);
        }

        public List<CSVColumnSetup> customColumns
        {
            get => model.CustomColumns ?? (model.CustomColumns = new());
            // The comparison is by list reference, so passing the same list back after editing it
            // raises no notification.
            set => SetProperty(model.CustomColumns, value, model, (m, v) => m.CustomColumns = v);
        }

        public int firstRowWithData
        {
            get => model.FirstRowWithData;
            // Unlike a null column list, an int row value needs no fallback; any value, including
            // zero or negative, is stored as given.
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
