/*
 * Lets a view model built on the toolkit's ObservableValidator reuse a FluentValidation validator
 * written for the model it edits. The view model wraps an edit copy of the model. RunValidateModel
 * checks the whole model. GetRulesForProperty maps a view-model property to the model member named
 * in its UseModelValidationRulesAttribute and returns that member's rules. The attribute itself
 * validates only that member when data-annotation validation runs. Both RunValidateModel and the
 * attribute validate whatever GetModel returns, so overriding GetModel changes what they check.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FluentValidation;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace LORRAVIA.CommonCode.Validation
{
    public abstract class ValidateableVMBase<TModel> : ObservableValidator, IGetRulesForMember
        where TModel : class
    {
        protected readonly TModel editCopy;
        protected readonly AbstractValidator<TModel> _validator;

        public ValidateableVMBase(TModel editCopy, AbstractValidator<TModel> validator)
        {
            this.editCopy = editCopy;
            this._validator = validator;
        }

        public virtual TModel GetModel()
        {
            return editCopy;
        }

        public IEnumerable<IValidationRule> GetRulesForProperty(string propertyName)
        {
            // A property without the attribute yields a null member name, which is passed on to
            // the descriptor unchanged.
            var attrib = this.GetType().GetProperty(propertyName)?.GetCustomAttribute<UseModelValidationRulesAttribute>();
            return _validator.CreateDescriptor().GetRulesForMember(attrib?.ModelMemberName);
        }

        public FluentValidation.Results.ValidationResult RunValidateModel()
        {
            return _validator.Validate(GetModel());
        }

        protected class UseModelValidationRulesAttribute : ValidationAttribute
        {
            public readonly string ModelMemberName;

            public UseModelValidationRulesAttribute(string ModelMemberName)
            {
                this.ModelMemberName = ModelMemberName;
            }

            protected override ValidationResult IsValid(object value, ValidationContext validationContext)
            {
                if (validationContext?.ObjectInstance is ValidateableVMBase<TModel> viewModel)
                {
                    // IncludeProperties limits the run to rules for ModelMemberName, so errors on
                    // other members do not fail this property.
                    var res = viewModel._validator.Validate(viewModel.GetModel(), options => options.IncludeProperties(ModelMemberName));
                    if (res.IsValid)
                    {
                        return ValidationResult.Success;
                   }
                   else
                   {
                        // Only the first error message is reported, even when several rules fail.
                        return new ValidationResult(res.Errors.First().ErrorMessage);
                   }
                }

                // Reached when the instance is not a ValidateableVMBase of the same TModel, such
                // as a view model over a different model type.
                throw new InvalidOperationException("UseModelValidationRulesAttribute must be used in a ValidateableVMBase, with matching generic type.");
            }
        }
    }
}
