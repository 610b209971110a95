/*
 * Saves and loads a single 2D annotative tools object as a blob-based file, with the blob version
 * set from the same 9.9.0 constants as the file header.
 */
using AppAPI;

namespace DipsAPI
{
    public class DipsToolsFile : IBlobBuilder, IBlobReader
    {
        public const string DipsFileExtension = "toolsdips";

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

        public const string ToolsFileLabel = "tools";

        public readonly FileBlobHelperWithProtoSerialization<AnnotativeTools2D> AnnotativeTools;

        private readonly BlobHelperMap map = new();

        public DipsToolsFile()
        {
            AnnotativeTools = new(
                ToolsFileLabel,
                new FileVersion(MajorVersion, MinorVersion, PatchVersion),
                map);
        }

        public IEnumerable<Blob> GetAllBlobs()
        {
            return map.GetAllBlobs();
        }

        /// <summary>
        /// Each blob read is handed to the shared map by its type and byte length; the result of
        /// TryReadBlob is discarded and the file header is not consulted.
        /// </summary>
        public void ReadBlobData(Stream s, BlobHeader header, FileHeader fileHeader)
        {
            map.TryReadBlob(header.blobType, header.byteLengthOfBlob, s);
        }
    }
}
