/*
 * Exposes a discontinuity CSV import settings model to bound views. Every property reads from and
 * writes straight to the wrapped model, raising change notification through SetProperty.
 * ResetModelTo copies another settings object into the same model instance instead of swapping it,
 * so anything holding the model sees the new values, and it announces most of the changed
 * properties afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsProject.ViewModels;

namespace DipsProject.ImportCSV;

public class ImportCSVDiscontinuitiesDataSettingsVM : ObservableObject, IImportCSVSettings
{
    public ImportCSVDiscontinuitiesDataSettingsVM(ImportCSVDiscontinuitiesDataSettings model)
    {
        this.model = model;
    }
    
    public ImportCSVDiscontinuitiesDataSettings model { get; private set; }
    
    /// <summary>
    /// Field-by-field copy into the existing model, so the reference exposed by model never
    /// changes.
    /// </summary>
    public void ResetModelTo(ImportCSVDiscontinuitiesDataSettings newSettings)
    {
        model.Delimiter = newSettings.Delimiter;
        model.FirstRowWithData = newSettings.FirstRowWithData;

        model.DefaultExtractUnits = newSettings.DefaultExtractUnits;
        model.DefaultHeaderExtractionStartRow = newSettings.DefaultHeaderExtractionStartRow;

        // Each column setup is deep-cloned with protobuf-net, so later edits to these lists leave
        // newSettings unchanged. A null list becomes an empty one.
        model.Columns = (newSettings.Columns ?? new List<CSVColumnSetup>())
            .Select(x => ProtoBuf.Serializer.DeepClone(x))
            .ToList();

        model.CustomColumns = (newSettings.CustomColumns ?? new List<CSVColumnSetup>())
            .Select(x => ProtoBuf.Serializer.DeepClone(x))
            .ToList();

        model.SelectedOrientationConvention = newSettings.SelectedOrientationConvention;
        model.IncludeXYZ = newSettings.IncludeXYZ;
        model.IncludeQuantity = newSettings.IncludeQuantity;
        model.IncludePersistence = newSettings.IncludePersistence;

        // The Include flags are copied but raise no change notification, so bound views of those
        // values are not refreshed.
        OnPropertyChanged(nameof(DefaultExtractUnits));
        OnPropertyChanged(nameof(DefaultHeaderExtractionStartRow));
        OnPropertyChanged(nameof(selectedOrientationConvention));
        OnPropertyChanged(nameof(delimiter));
        OnPropertyChanged(nameof(columns));
        OnPropertyChanged(nameof(customColumns));
        OnPropertyChanged(nameof(firstRowWithData));
    }
    
    public OrientationConventionVM selectedOrientationConvention
    {
        // The stored enum is mapped back to its view model on every read.
        get => EnumViewModel<eOrientationConvention, OrientationConventionVM>.FromEnumValue(
            model.SelectedOrientationConvention);
        // A null selection is stored as Dip/Dip Direction rather than null.
        set => SetProperty(model.SelectedOrientationConvention, value?.enumValue ?? eOrientationConvention.DipDipDirectionOrientation,
            model, (m, v) => m.SelectedOrientationConvention = v);
    }

    public string delimiter
    {
        get => model.Delimiter;
        set => SetProperty(model.Delimiter, value, model, (m, v) => m.Delimiter = v);
    }

    public int firstRowWithData
    {
        get => model.FirstRowWithData;
        set => SetProperty(model.FirstRowWithData, value, model, (m, v) => m.FirstRowWithData = v);
    }

    public List<CSVColumnSetup> columns
    {
        // A missing list is created and stored on the model, so callers never get null and items
        // they add persist in the model.
        get => model.Columns ?? (model.Columns = new List<CSVColumnSetup>());
        // SetProperty compares the lists by reference, so assigning the same instance raises no
        // notification even if its items changed.
        set => SetProperty(model.Columns, value, model, (m, v) => m.Columns = v);
    }

    public List<CSVColumnSetup> customColumns
    {
        get => model.CustomColumns ?? (model.CustomColumns = new List<CSVColumnSetup>());
        set => SetProperty(model.CustomColumns, value, model, (m, v) => m.CustomColumns = v);
    }

    public bool DefaultExtractUnits
    {
        get => model.DefaultExtractUnits;
        set => SetProperty(model.DefaultExtractUnits, value, model, (m, v) => m.DefaultExtractUnits = v);
    }

    public int DefaultHeaderExtractionStartRow
    {
        get => model.DefaultHeaderExtractionStartRow;
        set => SetProperty(model.DefaultHeaderExtractionStartRow, value, model,
            (m, v) => m.DefaultHeaderExtractionStartRow = v);
    }
}
