/*
 * Holds a shared validator that requires IntersectionOptions.SetVersusSet to be non-null and
 * checks nothing else.
 */
using DipsAPI;
using FluentValidation;

namespace DipsProject.Validators
{
	public class IntersectionOptionsValidator : AbstractValidator<IntersectionOptions>
	{
		public static readonly IntersectionOptionsValidator Instance = new();

		private IntersectionOptionsValidator()
		{
			_ = RuleFor(settings => settings.SetVersusSet).NotNull();
		}
	}
}
