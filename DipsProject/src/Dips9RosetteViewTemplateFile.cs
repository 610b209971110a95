/*
 * Saves and loads one named rosette preset as a blobbed file with the rosette view template
 * header. GetPresetOptions and WriteFile open the path and pass its stream to Read and Write. Read
 * and Write use a new template file object whose PresetOptions blob carries the value. Unlike the
 * list files, Read applies no fallback, so callers get whatever the blob holds, null included.
 */
using System.IO;
using AppAPI;

namespace DipsProject
{
    public static class Dips9RosetteViewTemplateFile
    {
        public const string fileExtension = ".rosetteviewtemplate";

        public static DipsAPI.ProtoWithName<DipsAPI.RosettePresetOptions> GetPresetOptions(string filePath)
        {
            using(TextReader textReader = new StreamReader(filePath))
            {
                // Only the reader's underlying stream is read. Disposing the reader at the end of
                // the block closes the file.
                return Read(((StreamReader)textReader).BaseStream);
            }
        }
        public static DipsAPI.ProtoWithName<DipsAPI.RosettePresetOptions> Read(Stream stream)
        {
            DipsAPI.DipsRosetteViewTemplateFile rosetteViewTemplateFile = new DipsAPI.DipsRosetteViewTemplateFile();
            BlobbedFileReader dipsReader = new BlobbedFileReader(rosetteViewTemplateFile);

            dipsReader.Read(stream);
            // There is no null fallback here, so a file without this blob yields null.
            return rosetteViewTemplateFile.PresetOptions.FileBlobValue;
        }

        public static void WriteFile(DipsAPI.ProtoWithName<DipsAPI.RosettePresetOptions> presetOptions, string filePath)
        {
            // Append is false, so an existing template file is overwritten.
            using(TextWriter textWriter = new StreamWriter(filePath, false))
            {
                Write(((StreamWriter)textWriter).BaseStream, presetOptions);
            }
        }
        public static void Write(Stream stream, DipsAPI.ProtoWithName<DipsAPI.RosettePresetOptions> presetOptions)
        {
            DipsAPI.DipsRosetteViewTemplateFile rosetteViewTemplateFile = new DipsAPI.DipsRosetteViewTemplateFile();

            BlobbedFileWriter dipsWriter = new BlobbedFileWriter(DipsAPI.DipsRosetteViewTemplateFile.Header, rosetteViewTemplateFile);
            // This is set before Write because the writer was given the file object and takes the
            // preset from it when writing.
            rosetteViewTemplateFile.PresetOptions.FileBlobValue = presetOptions;
            dipsWriter.Write(stream);
        }
    }
}
