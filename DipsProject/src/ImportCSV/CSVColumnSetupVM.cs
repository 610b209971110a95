/*
 * A view model for one CSV import column. It wraps a CSVColumnSetup and exposes the column's
 * parameter name, assigned column (as a number or a spreadsheet letter), flags, data type and unit
 * format for binding. Data type and format live in private fields and reach the model only through
 * UpdateModel, which runs in GetModel and when a standalone instance changes type or format. An
 * instance built with a shared source forwards its type and format edits to that source and copies
 * the source's fields back from its PropertyChanged events. SetModel swaps the wrapped model and
 * recomputes type, format and handler.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using LORRAVIA.CommonCode;
using DipsAPI;
using DipsProject.DataDescriptors;

namespace DipsProject.ImportCSV
{
    public partial class CSVColumnSetupVM : ObservableObject, ICSVColumnSetup
    {
        /// <summary>
        /// When set, data type and format edits go to this source instead of being stored locally.
        /// </summary>
        private CSVColumnSetupVM _sharedSource;

        private IColumnHandler _colHandler;
        [ObservableProperty]
        private bool isDataTypeEnabled; 
        [ObservableProperty] 
        private bool isUnitEnabled;

        /// <summary>
        /// Called with parameterName to replace the handler of custom columns; a null result keeps
        /// the current handler.
        /// </summary>
        public Func<string, IColumnHandler> CustomColumnHandlerFactory { get; set; }

        public CSVColumnSetupVM(CSVColumnSetup model, bool isDataTypeEnabled, bool isUnitEnabled, IColumnHandler colHandler)
        {
            this.model = model;
            this.isDataTypeEnabled = isDataTypeEnabled;
            this.isUnitEnabled = isUnitEnabled;
            _colHandler = colHandler;

            _dataTypeModel = DataTypes.TypeModelFromType(model.DataType);
            var availableFormats = _dataTypeModel.KnownDataFormatsForDataType;
            // Picks the format whose DataFormat equals the model's unit, else the first known
            // format; First throws if the type has no formats.
            _selectedFormat = availableFormats.FirstOrDefault(f => f.Formatter.DataFormat == model.Unit) ?? availableFormats.First();
        }

        public CSVColumnSetupVM(CSVColumnSetup model, bool isDataTypeEnabled, bool isUnitEnabled, IColumnHandler colHandler, CSVColumnSetupVM sharedSource)
        {
            this.model = model;
            this.isDataTypeEnabled = isDataTypeEnabled;
            this.isUnitEnabled = isUnitEnabled;
            _colHandler = colHandler;
            _sharedSource = sharedSource;

            // Copies the source's current values once; later changes arrive through the
            // subscription below.
            _dataTypeModel = sharedSource._dataTypeModel;
            _selectedFormat = sharedSource._selectedFormat;

            // Only the two names raised by the source's type and format setters are handled; the
            // literals must match those nameof names or updates stop flowing.
            sharedSource.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "dataTypeModel")
                {
                    _dataTypeModel = sharedSource._dataTypeModel;
                    OnPropertyChanged("dataTypeModel");
                    OnPropertyChanged("dataType");
                    OnPropertyChanged("availableFormats");
                }
                if (e.PropertyName == "selectedFormat")
                {
                    _selectedFormat = sharedSource._selectedFormat;
                    OnPropertyChanged("selectedFormat");
                    OnPropertyChanged("headerWithUnitLabel");
                }
            };
        }

        public void SetModel(CSVColumnSetup model)
        {
            this.model = model;

            // Type and format are rebuilt from the new model, the same way the first constructor
            // does.
            _dataTypeModel = DataTypes.TypeModelFromType(model.DataType);
            OnPropertyChanged(nameof(dataTypeModel));
            OnPropertyChanged(nameof(dataType));
            OnPropertyChanged(nameof(availableFormats));

            var formats = _dataTypeModel.KnownDataFormatsForDataType;
            _selectedFormat = formats.FirstOrDefault(f => f.Formatter.DataFormat == model.Unit) ?? formats.First();
            OnPropertyChanged(nameof(selectedFormat));

            RefreshCustomColumnHandlerIfNeeded();

            // An empty property name tells bindings that every property changed, so name, column
            // and flags refresh too.
            OnPropertyChanged(string.Empty);
        }

        private void RefreshCustomColumnHandlerIfNeeded()
        {
            // Only custom columns with a factory get a new handler; isCustom is set by callers,
            // not here.
            if (!isCustom || CustomColumnHandlerFactory == null) return;

            var newHandler = CustomColumnHandlerFactory(parameterName);
            if (newHandler != null)
                _colHandler = newHandler;
        }

        public bool isCustom { get; set; }
        public CSVColumnSetup GetModel()
        {
            // Syncs type and unit first, so the returned model matches the current selection even
            // on a shared-source instance, whose setters never call UpdateModel.
            UpdateModel();
            return model;
        }

        private void UpdateModel()
        {
            model.DataType = _dataTypeModel.DataType;
            // A null format is stored as an empty unit.
            model.Unit = _selectedFormat?.Formatter.DataFormat ?? string.Empty;
        }

        private CSVColumnSetup model { get; set; }

        public string parameterName
        {
            get => model.ParameterName;
            set
            {
                // SetProperty writes through the callback and returns true only on a real change,
                // so the handler refresh runs only when the name actually differs.
                if (SetProperty(model.ParameterName, value, model, (m, v) => m.ParameterName = v))
                {
                    RefreshCustomColumnHandlerIfNeeded();
                }
            }
        }

        public int assignedColumn1Based
        {
            get => model.AssignedColumn1Based;
            set
            {
                SetProperty(model.AssignedColumn1Based, value, model, (m, v) => m.AssignedColumn1Based = v);
                // Raised even when the number is unchanged, so the letter view always re-reads.
                OnPropertyChanged(nameof(assignedColumnLetter));
            }
        }

        public string assignedColumnLetter
        {
            // The helper takes a 0-based index, so a stored 1 is passed as 0.
            get => LORRAVIASpreadsheetHelper.getColumnNameFromIndex(model.AssignedColumn1Based-1);
            set
            {
                var col = LORRAVIASpreadsheetHelper.getIndexFromColumnName(value);
                // A negative index means the text was rejected; re-raising the notification makes
                // the binding re-read the getter and show the stored column again.
                if (col >= 0)
                {
                    // Converts back to 1-based, e.g. index 2 is stored as 3.
                    var intVal = col+1; 
                    SetProperty(model.AssignedColumn1Based, intVal, model, (m, v) => m.AssignedColumn1Based = intVal);
                }
                else
                {
                    OnPropertyChanged(nameof(assignedColumnLetter));
                }
            }
        }

        /// <summary>
        /// Recomputed on each read; selectedFormat's setter raises its notification.
        /// </summary>
        public string headerWithUnitLabel => LabelHelper.CreateLabelWithUnit(parameterName, _selectedFormat?.Formatter.DataFormat ?? string.Empty, false);

        public bool isRequired
        {
            get => model.IsRequired;
            set
            {
                SetProperty(model.IsRequired, value, model, (m, v) => m.IsRequired = v);
            }
        }

        public bool import {
            get => model.Import;
            set
            {
                SetProperty(model.Import, value, model, (m, v) => m.Import = v);
            }
        }

        public IColumnHandler colHandler { get => _colHandler; }

         public IDataTypeModel dataTypeModel
        {
            get => _dataTypeModel;
            set
            {
                // The local field changes only when the source raises its own notification.
                if (_sharedSource != null)
                {
                    _sharedSource.dataTypeModel = value; // propagate change
                }
                else if (SetProperty(ref _dataTypeModel, value))
                {
                    // Reset selected format to first available format
                    _selectedFormat = value.KnownDataFormatsForDataType.First();
                    OnPropertyChanged(nameof(availableFormats));
                    OnPropertyChanged(nameof(selectedFormat));
                    OnPropertyChanged(nameof(dataType));
                    OnPropertyChanged(nameof(isUnitSelectionEnabled));

                    // Only standalone instances write to the model here; shared ones rely on
                    // GetModel.
                    UpdateModel();
                }
            }
        }
        public eDataType dataType => _dataTypeModel.DataType;
        public IEnumerable<IDataTypeModel> availableDataTypes => DataTypes.AllDataTypeModels;
        public IEnumerable<IDataFormatterModel> availableFormats => _dataTypeModel.KnownDataFormatsForDataType;
        private IDataTypeModel _dataTypeModel;
        private IDataFormatterModel _selectedFormat;
        public IDataFormatterModel selectedFormat
        {
            get => _selectedFormat;
            set
            {
                // Same forwarding as dataTypeModel, with this instance updated by the source's
                // event.
                if (_sharedSource != null)
                {
                    _sharedSource.selectedFormat = value; // propagate change
                }
                else if (SetProperty(ref _selectedFormat, value))
                {
                    OnPropertyChanged(nameof(headerWithUnitLabel));
                    UpdateModel();
                }
            }
        }
        /// <summary>
        /// E.g. with units enabled but only one format, this is false and there is nothing to
        /// choose.
        /// </summary>
        public bool isUnitSelectionEnabled => isUnitEnabled && availableFormats.Count() > 1;
    }
}
