/*
 * Wraps an AngleData so it can be bound as a degree value, rebuilding the model on each edit.
 * Validation uses the supplied validator's rules for Degrees.
 */
using DipsAPI.CoreTypes;
using LORRAVIA.CommonCode.Validation;
using DipsData;
using System;
using System.Collections.Generic;
using FluentValidation;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DipsProject.ViewModels
{
    public class AngleVM : ObservableValidator, IGetRulesForMember
    {
        /// <summary>
        /// Each setter replaces the AngleData rather than changing it, so GetModel must be called
        /// again after an edit to see the new value.
        /// </summary>
        private AngleData model { get; set; }
        private readonly AbstractValidator<AngleData> validator;

        public AngleVM(AngleData model, AbstractValidator<AngleData> validator)
        {
            this.model = model;
            this.validator = validator;
        }

        public AngleData GetModel() => model;

        public IEnumerable<IValidationRule> GetRulesForProperty(string propertyName)
        {
            // propertyName is ignored, so both degree properties are checked with the rules for
            // AngleData.Degrees.
            return validator.CreateDescriptor().GetRulesForMember(nameof(AngleData.Degrees));
        }

        public double AngleDegrees
        {
            // Rounding applies only to the value read back; the stored angle keeps full precision.
            get => Math.Round(model.Degrees, FPAngle.NumberOfDegreeDecimalPlaces);
            set
            {
                model = AngleData.FromDegrees(value);
                OnPropertyChanged(nameof(AngleDegrees));
            }
        }

        public double AngleDegreesAllowNegative
        {
            // C#'s % keeps the sign of the left operand, so 390 reads as 30, -30 stays -30, and
            // -390 reads as -30.
            get => Math.Round(model.Degrees % 360, FPAngle.NumberOfDegreeDecimalPlaces);
            set
            {
                model = AngleData.FromDegrees(value);
                OnPropertyChanged(nameof(AngleDegreesAllowNegative));
            }
        }
    }
}
