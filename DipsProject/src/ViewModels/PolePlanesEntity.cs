/*
 * Exposes the visibility, color and transparency of the pole-plane layer to the UI by wrapping
 * three SettableState objects handed in by the caller. Each state's ValueChanged event is
 * forwarded as PropertyChanged, so bindings refresh even when the value is changed somewhere else.
 * The generated relay command only raises an event; a listener does the recoloring of the
 * viewport.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DipsProject.ViewModels
{
	public partial class PolePlanesEntity : ObservableObject, IVisibilityObject
	{
		private readonly SettableState<bool> _isVisible;
		private readonly SettableState<Color> _color;
		private readonly SettableState<int> _transparency;

		public PolePlanesEntity(SettableState<bool> isVisible, SettableState<Color> color, SettableState<int> transparency)
		{
			_isVisible = isVisible;
			_color = color;
			_transparency = transparency;

			// The lambdas capture this, so each state keeps this object reachable for as long as
			// the state lives.
			_isVisible.ValueChanged += (_) => OnPropertyChanged(nameof(IsVisible));
			_color.ValueChanged += (_) => OnPropertyChanged(nameof(Color));
			_transparency.ValueChanged += (_) => OnPropertyChanged(nameof(Transparency));
		}

		public bool IsVisible
		{
			get => _isVisible.Value;
			// The setter raises no notification itself; bindings are refreshed only through the
			// ValueChanged handlers wired in the constructor.
			set => _isVisible.SetState(value).Do();
		}

		public Color Color
		{
			get => _color.Value;
			set => _color.SetState(value).Do();
		}
		public int Transparency
		{
			get => _transparency.Value;
			set => _transparency.SetState(value).Do();
		}

		public string Name => "Pole Planes";

		/// <summary>
		/// Children is null, not an empty sequence, so any caller that enumerates it must check for
		/// null first.
		/// </summary>
		public IEnumerable<IVisibilityObject> Children => null;

		public event Action RandomizeViewportPoleColorsRequested;

		/// <summary>
		/// The toolkit's source generator turns this method into a RandomizePolePlaneColorsCommand
		/// for binding.
		/// </summary>
		[RelayCommand]
		private void RandomizePolePlaneColors()
		{
			this.RandomizeViewportPoleColorsRequested?.Invoke();
		}
	}
}
