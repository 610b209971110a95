/*
 * Holds the editable state for choosing a data type and one of its display formats for a named
 * data item. Each constructor assigns DataType through its property, and that setter refreshes
 * AvailableDataFormats and selects the first format. The constructor then replaces that selection
 * with the requested format by writing the backing field. Later changes of DataType from the view
 * reset the format list and the selection in the same way.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using DipsAPI;

using DipsProject.DataDescriptors;

using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DipsProject
{
    public partial class DataFormatEditVM : ObservableObject
    {
        public DataFormatEditVM( FullDataFormat fdf, IEnumerable<IDataTypeModel> AvailableDataTypes )
        {
            NameOfDataFormat = fdf.Descriptor.DataName.DataName;
            this.AvailableDataTypes = AvailableDataTypes;
            DataType = DataTypes.TypeModelFromType( fdf.Descriptor.DataType );
            var knownFormats = DataType.KnownDataFormatsForDataType;
            AvailableDataFormats = knownFormats;
            // Writing the field instead of the generated property skips the change notification
            // that the property would raise.
            selectedDataFormat = DataType.FormatModel( fdf.Format );
        }

        /// <summary>
        /// This constructor and the next never assign AvailableDataTypes, so it stays null.
        /// </summary>
        public DataFormatEditVM( string dataName, eDataType dataType, DataFormatter format )
        {
            NameOfDataFormat = dataName;
            DataType = DataTypes.TypeModelFromType( dataType );
            var knownFormats = DataType.KnownDataFormatsForDataType;
            AvailableDataFormats = knownFormats;
            selectedDataFormat = DataType.FormatModel( format );
        }

        public DataFormatEditVM( string dataName, IDataTypeModel dataType )
        {
            NameOfDataFormat = dataName;
            DataType = dataType;
            var knownFormats = DataType.KnownDataFormatsForDataType;
            AvailableDataFormats = knownFormats;
            selectedDataFormat = knownFormats.First();
        }

        public DataFormatEditVM( string dataName, IDataFormatterModel formatModel )
        {
            NameOfDataFormat = dataName;
            // Only the format's owning type is offered, so the type choice is fixed to it.
            AvailableDataTypes = new[] { formatModel.OwningTypeModel };
            DataType = formatModel.OwningTypeModel;
            var knownFormats = DataType.KnownDataFormatsForDataType;
            AvailableDataFormats = knownFormats;
            selectedDataFormat = formatModel;
        }

        public DataFormatEditVM( string dataName, IDataFormatterModel formatModel, IEnumerable<IDataTypeModel> AvailableDataTypes )
        {
            NameOfDataFormat = dataName;
            this.AvailableDataTypes = AvailableDataTypes;
            DataType = formatModel.OwningTypeModel;
            var knownFormats = DataType.KnownDataFormatsForDataType;
            AvailableDataFormats = knownFormats;
            selectedDataFormat = formatModel;
        }

        public string NameOfDataFormat { get; }

        public IEnumerable<IDataTypeModel> AvailableDataTypes { get; }

        private IDataTypeModel dataType;

        public IDataTypeModel DataType
        {
            get => dataType;
            set
            {
                SetProperty( ref dataType, value );
                // This runs on every assignment, even when SetProperty found the value unchanged.
                // Reassigning the same type therefore still resets the selection to the first
                // format. First throws InvalidOperationException if the type has no known formats.
                AvailableDataFormats = value.KnownDataFormatsForDataType;
                SelectedDataFormat = AvailableDataFormats.First();
            }
        }

        /// <summary>
        /// The toolkit generates the public AvailableDataFormats and SelectedDataFormat properties,
        /// with change notification, from these fields.
        /// </summary>
        [ObservableProperty]
        private IEnumerable<IDataFormatterModel> availableDataFormats;

        [ObservableProperty]
        private IDataFormatterModel selectedDataFormat;
    }
}
