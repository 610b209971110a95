/*
 * Saves and loads a list of set references as a blobbed file marked with the sets file header.
 * GetSets and WriteFile open the path and hand its stream to Read and Write. Those build a fresh
 * sets file object and pass the list through its Sets blob. Read replaces a missing blob with an
 * empty list.
 */
using System.Collections.Generic;
using System.IO;
using DipsAPI;
using AppAPI;

namespace DipsProject
{
    public static class Dips9SetsFile
    {
        public const string fileExtension = ".setsdips";

        public static List<ProtoReference<SetEntityInfo>> GetSets(string filePath)
        {
            using(TextReader textReader = new StreamReader(filePath))
            {
                // The reader just opens the file. Read works on its raw stream, which closes when
                // the reader is disposed.
                return Read(((StreamReader)textReader).BaseStream);
            }
        }
        public static List<ProtoReference<SetEntityInfo>> Read(Stream stream)
        {
            DipsSetsFile setsFile = new DipsSetsFile();
            BlobbedFileReader dipsReader = new BlobbedFileReader(setsFile);

            dipsReader.Read(stream);
            return setsFile.Sets.FileBlobValue ?? new List<ProtoReference<SetEntityInfo>>();
        }

        public static void WriteFile(List<ProtoReference<SetEntityInfo>> sets, string filePath)
        {
            // Because append is false, writing replaces any earlier contents of the file.
            using(TextWriter textWriter = new StreamWriter(filePath, false))
            {
                Write(((StreamWriter)textWriter).BaseStream, sets);
            }
        }
        public static void Write(Stream stream, List<ProtoReference<SetEntityInfo>> sets)
        {
            DipsAPI.DipsSetsFile setsFile = new DipsAPI.DipsSetsFile();

            BlobbedFileWriter dipsWriter = new BlobbedFileWriter(DipsSetsFile.Header, setsFile);
            // This must be filled before Write, since the writer reads the list from the file
            // object it was constructed with.
            setsFile.Sets.FileBlobValue = sets;
            dipsWriter.Write(stream);
        }
    }
}
