using System.IO;

namespace DipsProject;

/// <summary>
/// A view that can write a picture of itself to a stream.
/// </summary>
public interface ISupportsImageCapture
{
    /// <summary>
    /// A starting size in bytes for the stream the image is written to.
    /// </summary>
    int EstimateImageCapacity();

    bool WriteImageToStream(Stream stream);
}
