/*
 * Holds the unit definitions for a resizable 400 by 300 "Define Units" dialog, plus an optional
 * note.
 */
using System.Collections.Generic;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels
{
    public class DefineUnitsVM : DialogViewModelBase, IResizableDialogViewModel, IOkCancelDialogViewModel
    {
        public override string DefaultTitle => "Define Units";

        public DefineUnitsVM(IList<DataFormatEditVM> unitDefinitions)
        {
            this.unitDefinitions = unitDefinitions;
        }

        public IList<DataFormatEditVM> unitDefinitions { get; }

        public string? Note { get; set; } = null;
        /// <summary>
        /// This is true whenever Note is non-null, including an empty string.
        /// </summary>
        public bool isNoteVisible => this.Note is not null;
        public bool isResizable => true;

        public double DialogWidth => 400;
        public double DialogHeight => 300;
    }
}
