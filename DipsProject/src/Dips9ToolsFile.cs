/*
 * Saves and loads a set of 2D annotation tools as a blobbed file with the tools file header.
 * GetTools and WriteFile open the path and hand its stream to Read and Write. Those build a new
 * tools file object and pass the value through its AnnotativeTools blob. Read applies no default,
 * so it can return null.
 */
using System.IO;
using DipsAPI;
using AppAPI;

namespace DipsProject
{
    public static class Dips9ToolsFile
    {
        public const string fileExtension = ".toolsdips";

        public static AnnotativeTools2D GetTools(string filePath)
        {
            using (TextReader textReader = new StreamReader(filePath))
            {
                // The reader merely opens the file. Read takes its raw stream, which closes when
                // the reader is disposed.
                return Read(((StreamReader)textReader).BaseStream);
            }
        }
        public static AnnotativeTools2D Read(Stream stream)
        {
            DipsToolsFile toolsFile = new DipsToolsFile();
            BlobbedFileReader dipsReader = new BlobbedFileReader(toolsFile);

            dipsReader.Read(stream);
            return toolsFile.AnnotativeTools.FileBlobValue;
        }

        public static void WriteFile(AnnotativeTools2D tools, string filePath)
        {
            // Append is false, so the file's previous contents are replaced.
            using (TextWriter textWriter = new StreamWriter(filePath, false))
            {
                Write(((StreamWriter)textWriter).BaseStream, tools);
            }
        }
        public static void Write(Stream stream, AnnotativeTools2D tools)
        {
            DipsToolsFile toolsFile = new DipsToolsFile();

            BlobbedFileWriter dipsWriter = new BlobbedFileWriter(DipsToolsFile.Header, toolsFile);
            // This must be assigned before Write because the writer reads it from the file object.
            toolsFile.AnnotativeTools.FileBlobValue = tools;
            dipsWriter.Write(stream);
        }
    }
}
