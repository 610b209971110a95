/*
 * Loads and saves a DataFilter file by way of a DipsDataFilterFile provider whose DataFilter blob
 * holds the filter; reading fills that blob from the stream, and writing sends it out after the
 * header.
 */
using AppAPI;
using DipsAPI;
using DipsAPI.DipsModel;
using System.IO;

namespace DipsProject
{
    public static class Dips9DataFilterFile
    {
        public const string fileExtension = ".datafilter";
        public static DataFilter GetDataFilter(string filePath)
        {
            using (StreamReader reader = new StreamReader(filePath))
            {
                DipsDataFilterFile provider = new DipsDataFilterFile();
                BlobbedFileReader fileReader = new BlobbedFileReader(provider);
                fileReader.Read(reader.BaseStream);

                return provider.DataFilter.FileBlobValue;
            }
        }

        public static void WriteFile(DataFilter filter, string filePath)
        {
            // Passing false for append means an existing file at this path is overwritten, not
            // added to.
            using (StreamWriter writer = new StreamWriter(filePath, false))
            {
                DipsDataFilterFile fileProvider = new DipsDataFilterFile();
                BlobbedFileWriter fileWriter = new BlobbedFileWriter(DipsDataFilterFile.Header, fileProvider);

                // The filter goes into the provider before Write, so the writer has it to put into
                // the stream.
                fileProvider.DataFilter.FileBlobValue = filter;


                fileWriter.Write(writer.BaseStream);
            }
        }
    }

}
