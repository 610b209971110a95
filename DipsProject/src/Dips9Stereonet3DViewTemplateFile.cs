/*
 * Saves and loads one named 3D stereonet preset as a blobbed file with the 3D stereonet view
 * template header. GetPresetOptions and WriteFile open the path and pass its stream on to Read and
 * Write. Those create a fresh template file object and carry the preset in its PresetOptions blob.
 * Read hands back the blob value with no fallback, so it can be null.
 */
using System.IO;
using AppAPI;

namespace DipsProject
{
    public static class Dips9Stereonet3DViewTemplateFile
    {
        public const string fileExtension = ".stereonet3dviewtemplate";

        public static DipsAPI.ProtoWithName<DipsAPI.Stereonet3DPresetOptions> GetPresetOptions(string filePath)
        {
            using(TextReader textReader = new StreamReader(filePath))
            {
                // Only the underlying stream is parsed. Disposing the reader closes the file once
                // Read returns.
                return Read(((StreamReader)textReader).BaseStream);
            }
        }
        public static DipsAPI.ProtoWithName<DipsAPI.Stereonet3DPresetOptions> Read(Stream stream)
        {
            DipsAPI.DipsStereonet3DViewTemplateFile stereonet3DViewTemplateFile = new DipsAPI.DipsStereonet3DViewTemplateFile();
            BlobbedFileReader dipsReader = new BlobbedFileReader(stereonet3DViewTemplateFile);

            dipsReader.Read(stream);
            // Because there is no fallback value, a file without the blob returns null.
            return stereonet3DViewTemplateFile.PresetOptions.FileBlobValue;
        }

        public static void WriteFile(DipsAPI.ProtoWithName<DipsAPI.Stereonet3DPresetOptions> presetOptions, string filePath)
        {
            // Since append is false, an existing file is overwritten.
            using(TextWriter textWriter = new StreamWriter(filePath, false))
            {
                Write(((StreamWriter)textWriter).BaseStream, presetOptions);
            }
        }
        public static void Write(Stream stream, DipsAPI.ProtoWithName<DipsAPI.Stereonet3DPresetOptions> presetOptions)
        {
            DipsAPI.DipsStereonet3DViewTemplateFile stereonet3DViewTemplateFile = new DipsAPI.DipsStereonet3DViewTemplateFile();

            BlobbedFileWriter dipsWriter = new BlobbedFileWriter(DipsAPI.DipsStereonet3DViewTemplateFile.Header, stereonet3DViewTemplateFile);
            // This is set ahead of Write, which reads the preset from the file object the writer
            // was built with.
            stereonet3DViewTemplateFile.PresetOptions.FileBlobValue = presetOptions;
            dipsWriter.Write(stream);
        }
    }
}
