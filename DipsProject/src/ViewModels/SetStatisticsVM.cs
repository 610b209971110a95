/*
 * Lets a view edit the standard-deviation interval choices and the custom interval of
 * SetStatisticsSettings, checked by SetStatisticsSettingsValidator. Each property reads and writes
 * the base class's editCopy through SetProperty, which raises a change only when the new value
 * differs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsProject.Validators;
using FluentValidation;
using LORRAVIA.CommonCode.Validation;

namespace DipsProject.ViewModels
{
    public class SetStatisticsVM : ValidateableVMBase<SetStatisticsSettings>
    {
        #region Constructors
        public SetStatisticsVM(SetStatisticsSettings model) : base(model, SetStatisticsSettingsValidator.Instance)
        {
        }
        #endregion

        #region Properties
        public bool OneStdv
        {
            get => editCopy.OneStdDev;
            // The callback ignores its model argument and writes editCopy directly; that is the
            // same object passed in, so the result is the same.
            set => SetProperty(editCopy.OneStdDev, value, editCopy, (m, a) => editCopy.OneStdDev = a);
        }

        public bool TwoStdv
        {
            get => editCopy.TwoStdDev;
            set => SetProperty(editCopy.TwoStdDev, value, editCopy, (m, a) => editCopy.TwoStdDev = a);
        }

        public bool ThreeStdv
        {
            get => editCopy.ThreeStdDev;
            set => SetProperty(editCopy.ThreeStdDev, value, editCopy, (m, a) => editCopy.ThreeStdDev = a);
        }

        public bool Custom
        {
            get => editCopy.UseCustomInterval;
            set => SetProperty(editCopy.UseCustomInterval, value, editCopy, (m, a) => editCopy.UseCustomInterval = a);
        }

        /// <summary>
        /// The rules for this value come from the model's CustomInterval member.
        /// </summary>
        [UseModelValidationRules(nameof(SetStatisticsSettings.CustomInterval))]
        public double CustomInterval
        {
            get => editCopy.CustomInterval;
            set => SetProperty(editCopy.CustomInterval, value, editCopy, (m, a) => editCopy.CustomInterval = a);
        }
        #endregion
    }
}
