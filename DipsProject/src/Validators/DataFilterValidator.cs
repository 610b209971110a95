/*
 * Requires a data filter to have a non-null, non-empty name and filter string, checked through one
 * shared instance.
 */
using DipsAPI;

using FluentValidation;

namespace DipsProject.Validators
{
    public class DataFilterValidator : AbstractValidator<DataFilter>
    {
        private DataFilterValidator()
        {
            RuleFor( filter => filter.Name ).NotNull().NotEmpty();
            RuleFor( filter => filter.FilterString ).NotNull().NotEmpty();
        }

        public static readonly DataFilterValidator Instance = new DataFilterValidator();
    }
}
