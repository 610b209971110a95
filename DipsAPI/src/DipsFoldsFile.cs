/*
 * Describes a smaller blob file with extension foldsdips at version 9.9.0 that carries only the
 * folds collection: a list helper of fold references and its paired reference helper, both built
 * against one private BlobHelperMap. Saving and loading go entirely through that map, in the same
 * way as in DipsFile.
 */
using AppAPI;
using DipsAPI.DipsModel;
using System.Collections.Generic;

namespace DipsAPI
{
    public class DipsFoldsFile : IBlobBuilder, IBlobReader
    {
        public const string DipsFileExtension = "foldsdips";
        public static readonly FileVersion DipsFileVersion = new FileVersion(MajorVersion, MinorVersion, PatchVersion);
        public static readonly FileHeader Header = new FileHeader(DipsFileExtension, DipsFileVersion, null);

        public const uint MajorVersion = 9;
        public const uint MinorVersion = 9;
        public const uint PatchVersion = 0;

        public const string FoldsFileLabel = "folds";
        public const string FoldFileLabel = "foldReference";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<FoldEntityInfo>>> Folds;
        readonly ProtoReferenceBlobHelper<FoldEntityInfo> FoldsRefManger;

        BlobHelperMap map = new BlobHelperMap();
        public DipsFoldsFile()
        {
            Folds = new FileBlobHelperWithProtoSerialization<List<ProtoReference<FoldEntityInfo>>>(FoldsFileLabel, new FileVersion(9, 9, 0), map);
            // Uses the same label strings as DipsFile's folds pair. The callback is evaluated on
            // use, so it returns the Folds list current at that time. Unlike DipsFile, no protobuf
            // registration call precedes these helpers.
            FoldsRefManger = new ProtoReferenceBlobHelper<FoldEntityInfo>(FoldFileLabel, new FileVersion(9, 9, 0), () => this.Folds.FileBlobValue, this.map);
        }
        public IEnumerable<Blob> GetAllBlobs()
        {
            return map.GetAllBlobs();
        }

        public void ReadBlobData(System.IO.Stream s, BlobHeader header, FileHeader fileHeader)
        {
            map.TryReadBlob(header.blobType, header.byteLengthOfBlob, s);
        }
    }
}
