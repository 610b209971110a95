/*
 * Exposes the fill flag and fill color of a FillFormat for binding. Edits are written straight
 * into the wrapped model, and change notifications are raised only when a value really changes.
 */
using System.Drawing;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;

namespace DipsProject.ViewModels.AnnotativeTools
{
    public class FillFormatVM : ObservableObject
    {
        public readonly FillFormat model;

        public FillFormatVM(FillFormat model)
        {
            this.model = model;
        }

        public bool ApplyFill
        {
            get => model.ApplyFill;
            set => SetProperty(model.ApplyFill, value, model, (m, v) => m.ApplyFill = v);
        }

        public Color FillColor
        {
            get => model.FillColor;
            set => SetProperty(model.FillColor, value, model, (m, v) => m.FillColor = v);
        }

        /// <summary>
        /// Returns a separate FillFormat holding the current values, so callers do not share the
        /// instance being edited.
        /// </summary>
        public FillFormat GetModel()
        {
            return new FillFormat()
            {
                ApplyFill = ApplyFill,
                FillColor = FillColor
            };
        }
    }
}
