/*
 * Edits the X and Y of a two-dimensional vector. It reads and writes the base class's edit copy,
 * checked by the FluentValidation validator it is given.
 */
using DipsAPI;
using DipsProject.Validators;
using FluentValidation;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;

namespace DipsProject.ViewModels
{
    public class Vector2DVM : ValidateableVMBase<Vector2D>
    {
        public Vector2DVM(Vector2D model, AbstractValidator<Vector2D> validator) : base(model, validator)
        {
        }

        /// <summary>
        /// The attribute names Vector2D.X as the model member whose validation rules this property
        /// uses.
        /// </summary>
        [UseModelValidationRules(nameof(Vector2D.X))]
        public double X
        {
            get => editCopy.X;
            // The value is written to editCopy, and SetProperty raises a change only when it
            // differs.
            set => SetProperty(editCopy.X, value, editCopy, (m, v) => m.X = v);
        }
        [UseModelValidationRules(nameof(Vector2D.Y))]
        public double Y
        {
            get => editCopy.Y;
            set => SetProperty(editCopy.Y, value, editCopy, (m, v) => m.Y = v);
        }
    }
}
