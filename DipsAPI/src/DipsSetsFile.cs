/*
 * Packages a list of set references as a blob-based file with its own extension and a 9.9.0 header
 * version, for writing and reading alike. The list helper and the reference helper are built on
 * one shared map, and both interface methods delegate to that map alone.
 */
using AppAPI;

namespace DipsAPI
{
    public class DipsSetsFile : IBlobBuilder, IBlobReader
    {
        public const string DipsFileExtension = "setsdips";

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


        public const string SetsFileLabel = "sets";
        public const string SetFileLabel = "setReference";

        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<SetEntityInfo>>> Sets;

        private readonly ProtoReferenceBlobHelper<SetEntityInfo> SetsRefManger;

        private readonly BlobHelperMap map = new();

        public DipsSetsFile()
        {
            Sets = new(
                SetsFileLabel,
                new FileVersion(MajorVersion, MinorVersion, PatchVersion),
                map);

            // The lambda looks up Sets.FileBlobValue at each call, so the reference helper works
            // against whatever list Sets holds at that moment.
            SetsRefManger = new(
                SetFileLabel,
                new FileVersion(MajorVersion, MinorVersion, PatchVersion),
                () => Sets.FileBlobValue,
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
