/*
 * Line width and color editor for a LineFormat, checked by LineFormatValidator. Edits go to the
 * base class's editCopy rather than to the model that was passed in.
 */
using System.Drawing;
using DipsAPI;
using FluentValidation;
using LORRAVIA.CommonCode.Validation;

namespace DipsProject.ViewModels.AnnotativeTools
{
    public class LineFormatVM : ValidateableVMBase<LineFormat>
    {
        public LineFormatVM(LineFormat model) : base(model, Validators.LineFormatValidator.Instance)
        {
        }

        /// <summary>
        /// Width reuses the model validator's rules for LineWidth.
        /// </summary>
        [UseModelValidationRules(nameof(DipsAPI.LineFormat.LineWidth))]
        public int LineWidth
        {
            get => editCopy.LineWidth;
            set => SetProperty(editCopy.LineWidth, value, editCopy, (m, v) => m.LineWidth = v);
        }

        public Color LineColor
        {
            get => editCopy.LineColor;
            set => SetProperty(editCopy.LineColor, value, editCopy, (m, v) => m.LineColor = v);
        }
    }
}
