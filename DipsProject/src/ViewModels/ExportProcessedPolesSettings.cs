/*
 * Holds the column layout for the processed-pole CSV export and keeps a live preview of it. Each
 * ExportColVM wraps one chosen source column. Any change to the list of columns or to a column's
 * selection rebuilds the preview from the first PreviewSize poles. Each preview row is an
 * ExpandoObject keyed by the columns' positional field names. Write later streams a header row and
 * one row per pole to CSV in the same column order.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CsvHelper;
using DipsComputeFlow.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DipsAPI;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels
{
    public class ExportProcessedPolesSettings : ObservableObject
    {
        /// <summary>
        /// One exported column: it forwards header, unit and value lookups to its currently
        /// selected source column, and it removes itself from the parent's list when deleted.
        /// </summary>
        public class ExportColVM : ObservableObject, IColumnVM, IColumnHeaderVM
        {
            private readonly ExportProcessedPolesSettings parent;
            private IColumnVM selectedColumn;
            public ExportColVM(ExportProcessedPolesSettings parent, IColumnVM selectedColumn = null)
            {
                this.parent = parent;
                DeleteColumnCommand = new RelayCommand(DeleteColumn);
                if (selectedColumn is null)
                {
                    // Without a given column the first available one is used, so AvailbleColumns
                    // must hold at least one entry; First throws on an empty sequence.
                    this.selectedColumn = parent.AvailbleColumns.First();
                }
                else
                {
                    this.selectedColumn = selectedColumn;
                }
            }

            public IEnumerable<IColumnVM> AvailbleColumns => parent.AvailbleColumns;

            public IColumnVM SelectedColumn
            {
                get => selectedColumn;
                set
                {
                    selectedColumn = value;

                    // The parent preview is rebuilt first, so its Preview notification is raised
                    // before this column's header and unit notifications.
                    parent.RebuildPreviewData();

                    OnPropertyChanged(nameof(SelectedColumn));
                    OnPropertyChanged(nameof(Header));
                    OnPropertyChanged(nameof(UnitType));
                    OnPropertyChanged(nameof(HeaderNoUnit));
                }
            }

            public ICommand DeleteColumnCommand { get; }

            private int fieldIndex;
            /// <summary>
            /// FieldIndex is the column's current position and is reassigned on every preview
            /// rebuild; FieldName is that number as text and serves as the preview row key.
            /// </summary>
            public int FieldIndex { get => fieldIndex; set { fieldIndex = value; OnPropertyChanged(nameof(FieldIndex)); OnPropertyChanged(nameof(FieldName)); } }
            public string FieldName => fieldIndex.ToString();

            public FullDataFormat UnitType => selectedColumn.UnitType;

            public string Header => selectedColumn.Header;

            public string HeaderNoUnit => selectedColumn.HeaderNoUnit;

            private void DeleteColumn()
            {
                parent.ColumnsToExport.Remove(this);
            }

            public object GetDataFromPole(PoleWithExtraData pwed)
            {
                // The value is always returned as text, with an empty string when no column is
                // selected or the source yields null.
                return selectedColumn?.GetDataFromPole(pwed)?.ToString() ?? string.Empty;
            }
        }

        public ObservableCollection<ExportColVM> ColumnsToExport { get; } = new();

        private IEnumerable<PoleWithExtraData> polesToExport;

        public ExportProcessedPolesSettings(IEnumerable<PoleWithExtraData> polesToExport, IEnumerable<IColumnVM> AvailbleColumns,
                                            IEnumerable<IColumnVM> initialColumns)
        {
            this.AvailbleColumns = AvailbleColumns;
            this.polesToExport = polesToExport;
            AddColumnCommand = new RelayCommand(AddColumn);

            ColumnsToExport = new ObservableCollection<ExportColVM>(initialColumns.Select(x => new ExportColVM(this, x)));
            // After construction, adding, removing or moving a column rebuilds the preview; the
            // initial columns are built once by the explicit call below.
            ColumnsToExport.CollectionChanged += (o, e) => RebuildPreviewData();

            RebuildPreviewData();
        }

        public IEnumerable<PoleWithExtraData> PolesToExport
        {
            get => polesToExport;
            set
            {
                polesToExport = value;
                RebuildPreviewData();
                OnPropertyChanged(nameof(PolesToExport));
            }
        }
        public int PreviewSize => 50;

        public IEnumerable<IColumnVM> AvailbleColumns { get; }
        public ICommand AddColumnCommand { get; }

        private void AddColumn()
        {
            ColumnsToExport.Add(new ExportColVM(this));
        }

        private void RebuildPreviewData()
        {
            // A new list replaces the old one each time, and the Preview notification below tells
            // bindings to pick it up.
            Preview = new List<System.Dynamic.ExpandoObject>(PreviewSize);
            var previewData = PolesToExport.Take(PreviewSize);
            foreach (var pw in previewData)
            {
                var record = new ExpandoObject();
                var dict = (IDictionary<string, object>)record;
                var fieldIndex = 0;
                foreach (var col in ColumnsToExport)
                {
                    // Positions are renumbered in list order for every row, so a deletion closes
                    // the gap: with three columns, removing the middle one turns keys 0, 1, 2 into
                    // 0, 1.
                    col.FieldIndex = fieldIndex++;
                    var data = col?.GetDataFromPole(pw)?.ToString() ?? string.Empty;
                    dict[col.FieldName] = data;
                }
                Preview.Add(record);
            }
            OnPropertyChanged(nameof(Preview));
        }

        public List<ExpandoObject> Preview { get; protected set; }

        public void Write(StreamWriter s)
        {
            // With leaveOpen false, disposing the CSV writer at the end of Write also flushes and
            // closes the passed StreamWriter. The header row uses each column's Header rather than
            // HeaderNoUnit.
            using var csvWriter = new CsvWriter(s, CultureInfo.InvariantCulture, false);

            foreach (var col in ColumnsToExport)
            {
                var header = col.Header;
                csvWriter.WriteField(header);
            }
            csvWriter.NextRecord();
            // Unlike the preview, every pole is written, and cells follow the ColumnsToExport
            // order.
            foreach (var pw in polesToExport)
            {
                foreach (var col in ColumnsToExport)
                {
                    var data = col.GetDataFromPole(pw).ToString();
                    csvWriter.WriteField(data);
                }
                csvWriter.NextRecord();
            }
        }
    }
}
