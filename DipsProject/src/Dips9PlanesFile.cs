/*
 * Saves and loads a list of plane references as a blobbed file marked with the planes file header.
 * GetPlanes and WriteFile open the path and pass its stream to Read and Write. Those two create a
 * new planes file object and carry the list through its Planes blob. When the file holds no planes
 * blob, Read returns an empty list instead of null.
 */
using System.Collections.Generic;
using System.IO;
using DipsAPI;
using AppAPI;

namespace DipsProject
{
    public static class Dips9PlanesFile
    {
        public const string fileExtension = ".planesdips";

        public static List<ProtoReference<PlaneEntityInfo>> GetPlanes(string filePath)
        {
            using(TextReader textReader = new StreamReader(filePath))
            {
                // The reader serves only to open the file. Read consumes its underlying stream,
                // and the using block closes it afterwards.
                return Read(((StreamReader)textReader).BaseStream);
            }
        }
        public static List<ProtoReference<PlaneEntityInfo>> Read(Stream stream)
        {
            DipsPlanesFile setsFile = new DipsPlanesFile();
            BlobbedFileReader dipsReader = new BlobbedFileReader(setsFile);

            dipsReader.Read(stream);
            return setsFile.Planes.FileBlobValue ?? new List<ProtoReference<PlaneEntityInfo>>();
        }

        public static void WriteFile(List<ProtoReference<PlaneEntityInfo>> sets, string filePath)
        {
            // With append set to false, any existing file at the path is replaced.
            using(TextWriter textWriter = new StreamWriter(filePath, false))
            {
                Write(((StreamWriter)textWriter).BaseStream, sets);
            }
        }
        public static void Write(Stream stream, List<ProtoReference<PlaneEntityInfo>> sets)
        {
            DipsAPI.DipsPlanesFile setsFile = new DipsAPI.DipsPlanesFile();

            BlobbedFileWriter dipsWriter = new BlobbedFileWriter(DipsPlanesFile.Header, setsFile);
            // The blob must be filled before Write, since the writer was built around the file
            // object and reads the value from it.
            setsFile.Planes.FileBlobValue = sets;
            dipsWriter.Write(stream);
        }
    }
}
