/*
 * Holds a shared validator for lateral limits angles; its private constructor applies the 0 and 90
 * degree bounds through AngleValidatorHelper.
 */
using DipsAPI;
using DipsAPI.CoreTypes;

using FluentValidation;

namespace DipsProject.Validators;

public class LateralLimitsAngleValidator : AbstractValidator<AngleData>
{
	public static readonly LateralLimitsAngleValidator Instance = new();

	private LateralLimitsAngleValidator()
	{
		AngleValidatorHelper.DefineInclusiveBetweenRules(
			validator: this,
			min: AngleData.FromDegrees(0),
			max: AngleData.FromDegrees(90));
	}
}
