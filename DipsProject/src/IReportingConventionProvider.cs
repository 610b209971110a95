using DipsAPI;

namespace DipsProject;

/// <summary>
/// A view that reports orientations in the project's reporting convention.
/// </summary>
public interface IReportingConventionProvider
{
    eOrientationConvention ReportingConvention { get; }
}
