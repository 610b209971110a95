/*
 * Backs the symbol display options editor. It works on the base class's editCopy and validates
 * with the shared GeneralSymbolDisplayOptionsValidator. The eight per-symbol settings are wrapped
 * in PredefinedSymbolVM entries in a fixed order, and the first is selected at start.
 * restore_defaults takes a model from the restoreDefault callback and writes it through the view
 * models so bindings update. set_current_defaults hands GetModel to saveDefault only after
 * validation passes.
 */
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.Validators;
using FluentValidation;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace DipsProject
{
    public class GeneralSymbolDisplayOptionsVM : ValidateableVMBase<GeneralSymbolDisplayOptions>, IHaveDefaults
    {
        protected readonly Action<GeneralSymbolDisplayOptions> saveDefault;
        protected readonly Func<GeneralSymbolDisplayOptions> restoreDefault;

        public GeneralSymbolDisplayOptionsVM(GeneralSymbolDisplayOptions model, Func<GeneralSymbolDisplayOptions> restoreDefault,
             Action<GeneralSymbolDisplayOptions> saveDefault) : base(model, GeneralSymbolDisplayOptionsValidator.Instance)
        {
            this.restoreDefault = restoreDefault;
            this.saveDefault = saveDefault;

            // restore_defaults copies restored settings by position in this list, so adding or
            // reordering an entry needs the same change in its array.
            symbols = new List<PredefinedSymbolVM>
            {
                new PredefinedSymbolVM(editCopy.PoleVectors,"Pole Vectors"),
                new PredefinedSymbolVM(editCopy.DipVectors,"Dip Vectors"),
                new PredefinedSymbolVM(editCopy.CriticalVectors,"Critical Vectors"),
                new PredefinedSymbolVM(editCopy.IntersectionGrid,"Intersection (Grid)"),
                new PredefinedSymbolVM(editCopy.CriticalIntersectionGrid,"Critical Intersection (Grid)"),
                new PredefinedSymbolVM(editCopy.IntersectionOther,"Intersection (Other)"),
                new PredefinedSymbolVM(editCopy.CriticalIntersectionOther,"Critical Intersection (Other)"),
                new PredefinedSymbolVM(editCopy.Traverses ,"Traverses")                
            };

            // Set default selected symbol, e.g., the first in the list
            SelectedSymbol = symbols.FirstOrDefault();
        }

        [UseModelValidationRules(nameof(GeneralSymbolDisplayOptions.AllSymbolScalePercentage))]
        public double AllSymbolScalePercentage
        { 
            get=>editCopy.AllSymbolScalePercentage;
            // The CommunityToolkit SetProperty overload writes through the lambda into editCopy,
            // and it raises change notification only when the value differs.
            set=> SetProperty(editCopy.AllSymbolScalePercentage, value, editCopy, (m, v) => m.AllSymbolScalePercentage = v);
        }

        private PredefinedSymbolVM selectedSymbol;
        public PredefinedSymbolVM SelectedSymbol
        {
            get => selectedSymbol;
            set
            {
                // Unlike AllSymbolScalePercentage, this setter raises a change even when the same
                // entry is assigned again.
                selectedSymbol = value;
                OnPropertyChanged(nameof(SelectedSymbol));

            }

        }

        public List<PredefinedSymbolVM> symbols { get; }

        /// <summary>
        /// The style choices come from the shared EnumViewModel option list, the same source that
        /// restore_defaults converts through.
        /// </summary>
        public IEnumerable<SymbolStyleVM> symbolStyles => EnumViewModel<eSymbolStyle, SymbolStyleVM>.AllOptions;


        /// <summary>
        /// Restore the defaults to the current default settings
        /// </summary>
        public void restore_defaults()
        {
            
            // The callback runs on each call, so each restore reads the defaults as they stand at
            // that moment.
            var restoredModel = restoreDefault.Invoke();

            // The scale percentage is assigned through the property so that the UI is notified.
            AllSymbolScalePercentage=restoredModel.AllSymbolScalePercentage;

            // Each per-symbol setting is copied through the matching entry of the list, in the
            // list's order, so bindings are notified and the list keeps its objects.
            var restoredSymbols = new[]
            {
                restoredModel.PoleVectors,
                restoredModel.DipVectors,
                restoredModel.CriticalVectors,
                restoredModel.IntersectionGrid,
                restoredModel.CriticalIntersectionGrid,
                restoredModel.IntersectionOther,
                restoredModel.CriticalIntersectionOther,
                restoredModel.Traverses
            };
            // Both symbols and restoredSymbols hold eight entries, so i indexes each one at the
            // same position.
            for (int i = 0; i < symbols.Count; i++)
            {
                var symbol = symbols[i].symbolDisplaySetting;
                // The model's enum value is mapped through FromEnumValue to the view-model wrapper
                // type that this property holds.
                symbol.symbolStyle = EnumViewModel<eSymbolStyle, SymbolStyleVM>.FromEnumValue(restoredSymbols[i].SymbolStyle);
                symbol.borderColor = restoredSymbols[i].BorderColor;
                symbol.isFill = restoredSymbols[i].IsFill;
                symbol.fillColor = restoredSymbols[i].FillColor;
                symbol.symbolScale = restoredSymbols[i].SymbolScale;
            }

        }
        /// <summary>
        /// Save the current inputs as defaults
        /// </summary>
        public void set_current_defaults()
        {
            // Invalid inputs are never saved. The error box comes from a dialog launcher obtained
            // by a messenger request, because this view model holds no launcher of its own.
            if (RunValidateModel().IsValid)
            {
                this.saveDefault(GetModel());
            }
            else
                WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response.ShowErrorMessageBox("Save Current Defaults", "Invalid inputs. Cannot save current inputs as defaults.");
        }

       
    }
}
