/*
 * The data-filter file format: a fixed header with extension and version 9.9.0, plus one
 * proto-serialized DataFilter blob tied to a shared map. Writing collects blobs from that map.
 * Reading hands each blob's type, length and stream to the map.
 */
using AppAPI;

namespace DipsAPI
{
	public class DipsDataFilterFile : IBlobBuilder, IBlobReader
	{
		public const string DipsFileExtension = "datafilter";
		public const uint MajorVersion = 9;
		public const uint MinorVersion = 9;
		public const uint PatchVersion = 0;
		public const string DataFilterFileLabel = "dataFilter";
		public static readonly FileVersion DipsFileVersion = new FileVersion(MajorVersion, MinorVersion, PatchVersion);
		public static readonly FileHeader Header = new FileHeader(DipsFileExtension, DipsFileVersion);
		
		private readonly BlobHelperMap map = new BlobHelperMap();
		
		public readonly FileBlobHelperWithProtoSerialization<DataFilter> DataFilter;
		
		public DipsDataFilterFile()
		{
			// Passing the map here ties this helper to it, which is how GetAllBlobs and
			// ReadBlobData reach the DataFilter blob.
			DataFilter = new FileBlobHelperWithProtoSerialization<DataFilter>(DataFilterFileLabel, new FileVersion(0, 0, 0), map);
		}

		public IEnumerable<Blob> GetAllBlobs() => map.GetAllBlobs();
	

		public void ReadBlobData(Stream s, BlobHeader header, FileHeader fileHeader)
		{
			// The value returned by TryReadBlob is not checked here.
			map.TryReadBlob(header.blobType, header.byteLengthOfBlob, s);
		}
	}
}
