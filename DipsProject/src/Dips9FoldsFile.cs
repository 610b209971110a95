/*
 * Saves and loads a list of fold references as a blobbed file marked with the folds file header.
 * GetFolds and WriteFile only open the path and hand its stream to Read and Write. Read and Write
 * build a fresh folds file object and move the list through its Folds blob. Read turns a missing
 * blob into an empty list, so callers never get null.
 */
using System.Collections.Generic;
using System.IO;
using DipsAPI;
using AppAPI;

namespace DipsProject
{
    public static class Dips9FoldsFile
    {
        public const string fileExtension = ".foldsdips";

        public static List<ProtoReference<FoldEntityInfo>> GetFolds(string filePath)
        {
            using(TextReader textReader = new StreamReader(filePath))
            {
                // The text reader only opens the file. Its raw stream goes straight to Read, and
                // disposing the reader closes that stream.
                return Read(((StreamReader)textReader).BaseStream);
            }
        }
        public static List<ProtoReference<FoldEntityInfo>> Read(Stream stream)
        {
            DipsFoldsFile setsFile = new DipsFoldsFile();
            BlobbedFileReader dipsReader = new BlobbedFileReader(setsFile);

            dipsReader.Read(stream);
            return setsFile.Folds.FileBlobValue ?? new List<ProtoReference<FoldEntityInfo>>();
        }

        public static void WriteFile(List<ProtoReference<FoldEntityInfo>> folds, string filePath)
        {
            // Passing false for append means an existing file is overwritten, not extended.
            using(TextWriter textWriter = new StreamWriter(filePath, false))
            {
                Write(((StreamWriter)textWriter).BaseStream, folds);
            }
        }
        public static void Write(Stream stream, List<ProtoReference<FoldEntityInfo>> folds)
        {
            DipsAPI.DipsFoldsFile setsFile = new DipsAPI.DipsFoldsFile();

            BlobbedFileWriter dipsWriter = new BlobbedFileWriter(DipsFoldsFile.Header, setsFile);
            // This is assigned before Write runs because the writer holds the file object, not the
            // list.
            setsFile.Folds.FileBlobValue = folds;
            dipsWriter.Write(stream);
        }
    }
}
