/*
 * Holds one shared FluentValidation validator for AngleData, whose bound rules come from
 * AngleValidatorHelper with limits of 0 and 90 degrees.
 */
using DipsAPI;
using DipsAPI.CoreTypes;

using FluentValidation;

namespace DipsProject.Validators;

public class ConeAngleValidator : AbstractValidator<AngleData>
{
	public static readonly ConeAngleValidator Instance = new();

	private ConeAngleValidator()
	{
		AngleValidatorHelper.DefineInclusiveBetweenRules(
			validator: this,
			min: AngleData.FromDegrees(0),
			max: AngleData.FromDegrees(90));
	}
}
