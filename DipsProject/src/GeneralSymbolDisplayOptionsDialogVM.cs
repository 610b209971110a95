/*
 * Dialog wrapper that builds a GeneralSymbolDisplayOptionsVM from the model and both default
 * callbacks, exposes it as the dialog's view model and returns GetModel on demand. Validation runs
 * the shared validator over that model.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using DipsAPI;
using System.Xml.Serialization;
using DipsProject.Validators;
using System.Reflection.Emit;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.Win32;

namespace DipsProject
{
    public class GeneralSymbolDisplayOptionsDialogVM : DialogViewModelBase
    {
        private readonly GeneralSymbolDisplayOptionsVM modelVM;
        public override string DefaultTitle => "Symbols";
        public GeneralSymbolDisplayOptionsDialogVM(GeneralSymbolDisplayOptions model, Func<GeneralSymbolDisplayOptions> restoreDefault, Action<GeneralSymbolDisplayOptions> saveDefault)
        {
            IconName = DipsIconLibraryMap.PresetSymbolic.Name;
            modelVM = new GeneralSymbolDisplayOptionsVM(model, restoreDefault,saveDefault);
        }

        public override object ViewModel
        {
            get => modelVM;

        }

        public GeneralSymbolDisplayOptions Model => modelVM.GetModel();

        public IEnumerable<ValidationResult> Validate()
        {
            // Yields exactly one result, from the shared validator instance, for the model
            // GetModel returns at the time of enumeration.
            yield return GeneralSymbolDisplayOptionsValidator.Instance.Validate(modelVM.GetModel());
        }
    }
}
