using AppAPI;
using DipsAPI;
using DipsComputeFlow;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;

namespace DipsProject.ImportCSV
{
    /// <summary>
    /// Saves and loads a single template as a blobbed file: a file header, then one blob header,
    /// then the protobuf template bytes.
    /// </summary>
    public static class ImportCSVTemplateFile
    {
        // Define constants for file identification and versioning
        public const string fileType = "DIPS_CSV_TEMPLATE"; // File type identifier for import CSV template files
        public const string fileExtension = ".dipsimportcsvtpl"; // File extension for import CSV template files
        /// <summary>
        /// Files stamped with a newer version than this are rejected on read, so raise this only
        /// when the format changes.
        /// </summary>
        private static readonly FileVersion fileVersion = new FileVersion(1, 0, 0); // Current file format version

        // Define constants for blob type and version
        private const string blobType = "CSV_TEMPLATE";
        /// <summary>
        /// Blobs with a higher version than this are rejected on read; older or equal versions are
        /// accepted.
        /// </summary>
        private static readonly FileVersion blobVersion = new FileVersion(1, 0, 0); // Current version, can be updated as needed

        #region Public interface

        /// <summary>
        /// Writes an ImportCSVTemplate to a stream in the DIPS blobbed file format.
        /// </summary>
        /// <param name="template">The ImportCSVTemplate to write to the stream</param>
        /// <param name="stream">The output stream to write the template to</param>
        public static void WriteFile(ProtoWithName<ImportCSVTemplate> template, Stream stream)
        {
            var header = new FileHeader(fileType, fileVersion); // Create header for template files

            var builder = new SingleBlobBuilder(template); // Create blob builder for the template
            var writer = new BlobbedFileWriter(header, builder); // Create file writer instance

            writer.Write(stream); // Write the complete blobbed file to the stream
        }

        /// <summary>
        /// Writes an ImportCSVTemplate to a file in the DIPS blobbed file format.
        /// </summary>
        /// <param name="template">The ImportCSVTemplate to write to the file</param>
        /// <param name="filePath">The path where the template file should be created</param>
        /// <exception cref="ArgumentNullException">Thrown when filePath is null</exception>
        /// <exception cref="ArgumentException">Thrown when filePath is empty or contains invalid characters</exception>
        /// <exception cref="UnauthorizedAccessException">Thrown when write permission is denied for the file path</exception>
        public static void WriteFile(ProtoWithName<ImportCSVTemplate> template, string filePath)
        {
            // File.Create truncates any existing file at the path.
            using (var stream = File.Create(filePath)) // Create/overwrite file for writing
            {
                WriteFile(template, stream); // Write template to the file stream
            }
        }

        /// <summary>
        /// Reads an ImportCSVTemplate from a stream in the DIPS blobbed file format.
        /// </summary>
        /// <param name="stream">The input stream to read the template from</param>
        /// <returns>The ImportCSVTemplate deserialized from the stream</returns>
        /// <exception cref="ArgumentNullException">Thrown when stream is null</exception>
        /// <exception cref="InvalidOperationException">Thrown when the stream format is invalid or unsupported</exception>
        /// <exception cref="EndOfStreamException">Thrown when the stream ends unexpectedly during reading</exception>
        public static ProtoWithName<ImportCSVTemplate> ReadFile(Stream stream)
        {
            // Disposing the reader also closes the caller's stream, so the stream cannot be used
            // after this returns.
            using (var reader = new BinaryReader(stream)) // Create binary reader for raw data access
            {
                // The layout is a length prefix followed by that many bytes, read twice, once for
                // the file header and once for the blob header. It must match what
                // BlobbedFileWriter writes.
                var fileHeaderSize = reader.ReadInt32(); // Read file header size in bytes
                // ReadBytes returns fewer bytes than asked if the stream ends early, and does not
                // throw. A truncated header then fails when it is deserialized or validated.
                var fileHeaderBytes = reader.ReadBytes(fileHeaderSize); // Read serialized file header bytes

                using (var headerStream = new MemoryStream(fileHeaderBytes)) // Create stream for file header deserialization
                {
                    var header = Serializer.Deserialize<FileHeader>(headerStream); // Deserialize file header

                    // Validate file header type and version
                    if (header.fileType != fileType)
                    {
                        throw new InvalidOperationException($"Invalid file type. Expected {fileType} but got {header.fileType}");
                    }

                    // Check if file is from newer library version
                    if (header.fileVersion > fileVersion)
                    {
                        throw new InvalidOperationException($"File version {header.fileVersion} is newer than supported version {fileVersion}");
                    }

                    // The blob header is read only after the file header passes validation, so a
                    // file of the wrong type never has its blob parsed.
                    var blobHeaderSize = reader.ReadInt32(); // Read blob header size in bytes
                    var blobHeaderBytes = reader.ReadBytes(blobHeaderSize); // Read serialized blob header bytes

                    using (var blobHeaderStream = new MemoryStream(blobHeaderBytes)) // Create stream for blob header deserialization
                    {
                        var blobHeader = Serializer.Deserialize<BlobHeader>(blobHeaderStream); // Deserialize blob header

                        // Validate blob type and version
                        if (blobHeader.blobType != blobType)
                        {
                            throw new InvalidOperationException($"Invalid blob type. Expected {blobType} but got {blobHeader.blobType}");
                        }

                        // Check if blob is from newer library version
                        if (blobHeader.blobVersion > blobVersion)
                        {
                            throw new InvalidOperationException($"Blob version {blobHeader.blobVersion} is newer than supported version {blobVersion}");
                        }

                        // The blob length comes from the blob header rather than the remaining
                        // stream, so trailing bytes after the blob are ignored.
                        var blobDataBytes = reader.ReadBytes(blobHeader.byteLengthOfBlob); // Read blob data based on header length
                        using (var dataStream = new MemoryStream(blobDataBytes)) // Create stream for data deserialization
                        {
                            return Serializer.Deserialize<ProtoWithName<ImportCSVTemplate>>(dataStream); // Deserialize and return the template
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads an ImportCSVTemplate from a file in the DIPS blobbed file format.
        /// </summary>
        /// <param name="filePath">The path to the template file to read</param>
        /// <returns>The ImportCSVTemplate deserialized from the file</returns>
        /// <exception cref="ArgumentNullException">Thrown when filePath is null</exception>
        /// <exception cref="ArgumentException">Thrown when filePath is empty or contains invalid characters</exception>
        /// <exception cref="FileNotFoundException">Thrown when the specified file does not exist</exception>
        /// <exception cref="UnauthorizedAccessException">Thrown when read permission is denied for the file path</exception>
        /// <exception cref="InvalidOperationException">Thrown when the file format is invalid or unsupported</exception>
        /// <exception cref="EndOfStreamException">Thrown when the stream ends unexpectedly during reading</exception>
        public static ProtoWithName<ImportCSVTemplate> ReadFile(string filePath)
        {
            using (var stream = File.OpenRead(filePath)) // Open file for reading
            {
                return ReadFile(stream); // Read template from the file stream
            }
        }

        #endregion

        #region Private classes

        /// <summary>
        /// Produces exactly one blob holding the whole serialized template.
        /// </summary>
        private sealed class SingleBlobBuilder : IBlobBuilder
        {
            private readonly ProtoWithName<ImportCSVTemplate> template;

            public SingleBlobBuilder(ProtoWithName<ImportCSVTemplate> template)
            {
                this.template = template;
            }

            /// <summary>
            /// This is an iterator, so serialization runs when the writer enumerates it, not when
            /// the builder is constructed.
            /// </summary>
            public IEnumerable<Blob> GetAllBlobs()
            {
                using (var templateStream = new MemoryStream())
                {
                    Serializer.Serialize(templateStream, template); // Serialize the template object to the stream
                    var serializedTemplateBytes = templateStream.ToArray(); // Convert stream to byte array for blob data

                    var blob = new Blob
                    {
                        header = new BlobHeader(
                            blobType,
                            blobVersion,
                            byteLengthOfBlob: serializedTemplateBytes.Length),
                        data = serializedTemplateBytes
                    };

                    yield return blob;
                }
            }
        }

        #endregion
    }
}
