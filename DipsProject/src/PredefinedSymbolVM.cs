/*
 * Pairs a display name with a SymbolDisplaySettingVM built from one model setting, and forwards
 * any change inside that setting as a change of the whole symbolDisplaySetting property.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using LORRAVIA.CommonCode;
using DipsProject.Validators;
using LORRAVIA.CommonCode.Validation;
using FluentValidation;
using FluentValidation.Results;
using System.Xml.Serialization;
using System.Reflection.Metadata.Ecma335;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace DipsProject
{
   public class PredefinedSymbolVM:ObservableObject
    {
        public PredefinedSymbolVM(SymbolDisplaySetting model,string name)
        {
            Name = name;
            symbolDisplaySetting = new SymbolDisplaySettingVM(model);
            symbolDisplaySetting.PropertyChanged += SymbolDisplaySetting_PropertyChanged;
        }

        private void SymbolDisplaySetting_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any inner property change is re-raised under one name, so bindings that watch the
            // whole setting object refresh too.
            OnPropertyChanged(nameof(symbolDisplaySetting));
        }

        public string Name { get; }
        public SymbolDisplaySettingVM symbolDisplaySetting { get; }
    }
}
