/*
 * Bundles six DataFormatter values, one per physical quantity, into an immutable value set only at
 * initialization.
 */
using DipsAPI;
namespace DipsProject;

/// <summary>
/// As a readonly record struct, two instances are equal when all six formatters are equal.
/// </summary>
public readonly record struct AllUnitFormatters
{
	public DataFormatter Length { get; init; }
	public DataFormatter Angle { get; init; }
	public DataFormatter Area { get; init; }
	public DataFormatter Volume { get; init; }
	public DataFormatter Force { get; init; }
	public DataFormatter Pressure { get; init; }
}
