/*
 * Packages a list of plane references as a blob-based file with its own extension and a fixed
 * 9.9.0 header version, used both for writing and for reading. The two blob helpers are built
 * around one shared map. Both interface methods delegate straight to that map, so it is the only
 * state the class holds.
 */
using AppAPI;

namespace DipsAPI
{
    public class DipsPlanesFile : IBlobBuilder, IBlobReader
    {
        public const string DipsFileExtension = "planesdips";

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


        public const string PlanesFileLabel = "planes";
        public const string PlaneFileLabel = "planeReference";

        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<PlaneEntityInfo>>> Planes;
        
        private readonly ProtoReferenceBlobHelper<PlaneEntityInfo> PlanesRefManger;

        private readonly BlobHelperMap map = new();

        public DipsPlanesFile()
        {
            Planes = new(
                PlanesFileLabel,
                new FileVersion(MajorVersion, MinorVersion, PatchVersion),
                map);

            // The lambda reads Planes each time it runs, so the reference helper sees the list
            // Planes holds at that moment rather than one captured when the constructor ran.
            PlanesRefManger = new(
                PlaneFileLabel, 
                new FileVersion(MajorVersion, MinorVersion, PatchVersion), 
                () => Planes.FileBlobValue, 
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
