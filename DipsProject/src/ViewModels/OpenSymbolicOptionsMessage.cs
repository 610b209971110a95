/*
 * Empty record with no members, so only its type distinguishes instances.
 */
namespace DipsProject.ViewModels;

public record OpenSymbolicOptionsMessage
{
}
