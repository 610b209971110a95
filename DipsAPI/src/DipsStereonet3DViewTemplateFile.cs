/*
 * Stores one named set of 3D stereonet preset options as a template file; the header reports
 * 9.9.0, while the single options blob is created with version 0.0.0.
 */
using AppAPI;

namespace DipsAPI
{
    public class DipsStereonet3DViewTemplateFile : IBlobBuilder, IBlobReader
    {
        public const string DipsFileExtension = "stereonet3dviewtemplate";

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

        public const string PresetOptionsFileLabel = "stereonet3DPresetOptions";

        public readonly FileBlobHelperWithProtoSerialization<ProtoWithName<Stereonet3DPresetOptions>> PresetOptions;

        private readonly BlobHelperMap map = new();

        public DipsStereonet3DViewTemplateFile()
        {
            // The helper is given the class's only map, which is what GetAllBlobs returns from and
            // what ReadBlobData hands each incoming blob to, so nothing is read or written outside
            // it.
            PresetOptions = new(
                PresetOptionsFileLabel,
                new FileVersion(0, 0, 0),
                map);
        }

        public IEnumerable<Blob> GetAllBlobs()
        {
            return map.GetAllBlobs();
        }

        public void ReadBlobData(Stream s, BlobHeader header, FileHeader fileHeader)
        {
            map.TryReadBlob(header.blobType, header.byteLengthOfBlob, s);
        }

    }
}
