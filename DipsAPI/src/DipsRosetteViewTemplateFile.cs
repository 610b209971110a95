/*
 * Stores one named set of rosette preset options as a template file. The file header carries
 * version 9.9.0, while the options blob is built with version 0.0.0, and writing and reading both
 * pass through the single map the helper was given.
 */
using AppAPI;

namespace DipsAPI
{
    public class DipsRosetteViewTemplateFile:IBlobBuilder, IBlobReader
    {
        public const string DipsFileExtension = "rosetteviewtemplate";

        public const uint MajorVersion = 9;
        public const uint MinorVersion = 9;
        public const uint PatchVersion = 0;
        public static readonly FileVersion DipsFileVersion = new(
            MajorVersion,
            MinorVersion,
            PatchVersion);

        public static readonly FileHeader Header = new(
            DipsFileExtension,
            DipsFileVersion);

        public const string PresetOptionsFileLabel = "rosettePresetOptions";

        public readonly FileBlobHelperWithProtoSerialization<ProtoWithName<RosettePresetOptions>> PresetOptions;

        private readonly BlobHelperMap map = new();

        public DipsRosetteViewTemplateFile()
        {
            PresetOptions = new(
                PresetOptionsFileLabel,
                new FileVersion(0,0,0),
                map);
        }

        public IEnumerable<Blob> GetAllBlobs()
        {
            return map.GetAllBlobs();
        }

        /// <summary>
        /// Only the blob type and byte length from the blob header are passed on; the file header
        /// argument is not used here.
        /// </summary>
        public void ReadBlobData(Stream s, BlobHeader header, FileHeader fileHeader)
        {
            map.TryReadBlob(header.blobType, header.byteLengthOfBlob, s);
        }

    }
}
