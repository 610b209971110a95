/*
 * Saves and loads one named 2D stereonet preset as a blobbed file with the 2D stereonet view
 * template header. GetPresetOptions and WriteFile only open the path and forward its stream to
 * Read and Write. Read and Write create a new template file object and move the preset through its
 * PresetOptions blob. Read returns the blob value unchanged, with no fallback, so a file lacking
 * it gives null.
 */
using System.IO;
using AppAPI;

namespace DipsProject
{
    public static class Dips9Stereonet2DViewTemplateFile
    {
        public const string fileExtension = ".stereonet2dviewtemplate";

        public static DipsAPI.ProtoWithName<DipsAPI.Stereonet2DPresetOptions> GetPresetOptions(string filePath)
        {
            using(TextReader textReader = new StreamReader(filePath))
            {
                // The reader only opens the file. Its base stream is what Read parses, and the
                // using block closes it.
                return Read(((StreamReader)textReader).BaseStream);
            }
        }
        public static DipsAPI.ProtoWithName<DipsAPI.Stereonet2DPresetOptions> Read(Stream stream)
        {
            DipsAPI.DipsStereonet2DViewTemplateFile stereonet2DViewTemplateFile = new DipsAPI.DipsStereonet2DViewTemplateFile();
            BlobbedFileReader dipsReader = new BlobbedFileReader(stereonet2DViewTemplateFile);

            dipsReader.Read(stream);
            // No default is substituted, so callers must handle a null preset.
            return stereonet2DViewTemplateFile.PresetOptions.FileBlobValue;
        }

        public static void WriteFile(DipsAPI.ProtoWithName<DipsAPI.Stereonet2DPresetOptions> presetOptions, string filePath)
        {
            // False for append means the target file is truncated and rewritten.
            using(TextWriter textWriter = new StreamWriter(filePath, false))
            {
                Write(((StreamWriter)textWriter).BaseStream, presetOptions);
            }
        }
        public static void Write(Stream stream, DipsAPI.ProtoWithName<DipsAPI.Stereonet2DPresetOptions> presetOptions)
        {
            DipsAPI.DipsStereonet2DViewTemplateFile stereonet2DViewTemplateFile = new DipsAPI.DipsStereonet2DViewTemplateFile();

            BlobbedFileWriter dipsWriter = new BlobbedFileWriter(DipsAPI.DipsStereonet2DViewTemplateFile.Header, stereonet2DViewTemplateFile);
            // This is assigned before Write because the writer pulls the value from the file
            // object passed to its constructor.
            stereonet2DViewTemplateFile.PresetOptions.FileBlobValue = presetOptions;
            dipsWriter.Write(stream);
        }
    }
}
