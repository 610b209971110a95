using System.ComponentModel;
using CSharpFunctionalExtensions;
using DipsData.BearingData;

namespace DipsProject;

/// <summary>
/// A view that reports the orientation under the mouse, if any.
/// </summary>
public interface ITrendPlungeSource : INotifyPropertyChanged
{
    Maybe<TrendPlunge> Orientation { get; }
}
