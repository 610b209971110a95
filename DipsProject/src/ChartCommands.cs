/*
 * Builds the chart commands that act on the active document view, and keeps the checked state of
 * the toggle commands in step with that view. CreateCommands puts one command model per command
 * into the lookup, keyed by command name, each wrapping a relay command that the CommunityToolkit
 * generator makes from the [RelayCommand] methods below. The checkable models take their first
 * state from the active content view model, and messenger handlers later reset them when the
 * active view changes or when the active view model reports a toggle. Each command body finds the
 * active content view model through avr when it runs and acts only if that model has the expected
 * type, either flipping a property, opening a dialog or sending a message for another recipient to
 * handle.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;
using System.Collections.Generic;
using System.IO;

namespace DipsProject
{
	public sealed partial class ChartCommands : CommandList
	{
		/// <summary>
		/// This must run only once per instance, because WeakReferenceMessenger throws if the same
		/// recipient registers twice for one message type. The local checkable models are captured
		/// by the handlers registered at the end, and that capture is how they get updated later.
		/// </summary>
		public override void CreateCommands(Dictionary<string, IUICommandModel> lookup)
		{
			// change chart data
			CommandManager.AddCommandToLookup(
				nameof(ChangeDataCommand),
				new UICommandModel(nameof(ChangeDataCommand),
					"Change Data",
					"Change the data or Options for this chart",
					"Change the data or Options for this chart",
					IconLibraryMap.ChartProperties.Name,
					ChangeDataCommand),
				lookup);

			CommandManager.AddCommandToLookup(
				nameof(CopyDataCommand),
				new UICommandModel(nameof(CopyDataCommand),
					"Copy Data",
					"Copy this chart's data to Windows clipboard as text",
					"Copy this chart's data to Windows clipboard as text",
					IconLibraryMap.ChartCopy.Name,
					CopyDataCommand),
				lookup);

			CommandManager.AddCommandToLookup(
				nameof(ChartInExcelCommand),
				new UICommandModel(nameof(ChartInExcelCommand),
					"Chart in Excel",
					"Create a copy of this chart in Microsoft Excel",
					"Create a copy of this chart in Microsoft Excel",
					IconLibraryMap.ChartExcel.Name,
					ChartInExcelCommand),
				lookup);

			// Histogram commands

			CheckableUICommandModel applyWeightingModel = new CheckableUICommandModel(
				(avr?.ActiveDocumentView?.ContentViewModel as IAppliesWeighting)?.ApplyWeighting ?? false,
				nameof(ApplyWeighting),
				"Apply Weighting",
				"Toggle weighting",
				"Toggle weighting",
				DipsIconLibraryMap.WeightingApply.Name,
				ApplyWeightingCommand
				);

			CommandManager.AddCommandToLookup(
				nameof(ApplyWeightingCommand),
				applyWeightingModel,
				lookup);

			// If there is no active view, or its content view model is some other type, the chain
			// yields null and the toggle starts unchecked.
			CheckableUICommandModel showRelativeFrequencyModel = new CheckableUICommandModel(
				(avr?.ActiveDocumentView?.ContentViewModel as DipsHistogramChartUCViewModel)?.ShowRelativeFrequency ?? false,
				nameof(ShowRelativeFrequencyCommand),
				"Relative Frequency",
				"Toggle between frequency and relative frequency",
				"Toggle between frequency and relative frequency",
				IconLibraryMap.RelativeFrequency.Name,
				ShowRelativeFrequencyCommand
				);

			CommandManager.AddCommandToLookup(
				nameof(ShowRelativeFrequencyCommand),
				showRelativeFrequencyModel,
				lookup);

			CheckableUICommandModel showInputDistributionModel = new CheckableUICommandModel(
				(avr?.ActiveDocumentView?.ContentViewModel as IInputDistribution)?.ShowInputDistribution ?? false,
				nameof(ShowInputDistributionCommand),
				"Input Distribution",
				"Toggle visibility of the input distribution for the current dataset",
				"Toggle visibility of the input distribution for the current dataset",
				IconLibraryMap.InputDistribution.Name,
				ShowInputDistributionCommand);

			CommandManager.AddCommandToLookup(
				nameof(ShowInputDistributionCommand),
				showInputDistributionModel,
				lookup);

			// This is a plain command rather than a checkable one, because it opens a dialog
			// instead of flipping a state.
			CommandManager.AddCommandToLookup(
				nameof(FilterDistributionsCommand),
				new UICommandModel(nameof(FilterDistributionsCommand),
				"Filter Distributions",
				"Configure which statistical distributions to use for best fit",
				"Configure which statistical distributions to use for best fit",
				IconLibraryMap.InputDistribution.Name,
				FilterDistributionsCommand),
				lookup);

			// Scatter commands

			CheckableUICommandModel showRegressionLineModel = new CheckableUICommandModel(
				(avr?.ActiveDocumentView?.ContentViewModel as DipsScatterChartUCViewModel)?.ShowRegressionLine ?? false,
				nameof(ShowRegressionLineCommand),
				"Regression Line",
				"Toggle the visibility of the regression line",
				"Toggle the visibility of the regression line",
				IconLibraryMap.GraphRegression.Name,
				ShowRegressionLineCommand
				);

			CommandManager.AddCommandToLookup(
				nameof(ShowRegressionLineCommand),
				showRegressionLineModel,
				lookup);

			// Reusable commands

			CommandManager.AddCommandToLookup(
				nameof(ZoomAllCommand),
				new UICommandModel(nameof(ZoomAllCommand),
					"Zoom All",
					"Zoom to the min/max values of this chart",
					"Zoom to the min/max values of this chart",
					IconLibraryMap.EditZoomToFit.Name,
					ZoomAllCommand),
				lookup);

			CommandManager.AddCommandToLookup(
				nameof(CopyChartImageCommand),
				new UICommandModel(nameof(CopyChartImageCommand),
					"Copy Chart Image",
					"Copy this chart's data to Windows clipboard as an image",
					"Copy this chart's data to Windows clipboard as an image",
					IconLibraryMap.ToolImage.Name,
					CopyChartImageCommand),
				lookup);

			// Register to listen for any active document view changes in the program

			WeakReferenceMessenger.Default.Register(
				this,
				(object r, ActiveDocumentViewChangedMessage m) =>
				{
					// Every toggle is recomputed for the new view. For example, switching from a
					// histogram to a scatter chart unchecks Relative Frequency and sets Regression
					// Line from the scatter model, and a null view unchecks all four.
					applyWeightingModel.IsChecked = (m.Value?.ContentViewModel as IAppliesWeighting)?.ApplyWeighting ?? false;
					showRelativeFrequencyModel.IsChecked = (m.Value?.ContentViewModel as DipsHistogramChartUCViewModel)?.ShowRelativeFrequency ?? false;
					showInputDistributionModel.IsChecked=(m.Value?.ContentViewModel as IInputDistribution)?.ShowInputDistribution ?? false;
					showRegressionLineModel.IsChecked = (m.Value?.ContentViewModel as DipsScatterChartUCViewModel)?.ShowRegressionLine ?? false;
				});

			// Register to listen for toggles in weighting within the current VM

			WeakReferenceMessenger.Default.Register(
				this,
				(object r, IsWeightedChangedMessage m) =>
				{
					// A toggle raised by a view model that is not the active one is ignored, so a
					// background document cannot change the checked state. If there is no active
					// view, Equals(null) is false and nothing changes.
					if (m.ContentViewModel.Equals(avr.ActiveDocumentView?.ContentViewModel))
					{
						applyWeightingModel.IsChecked = m.IsWeighted;
					}
				});

			// Register to listen for toggles in relative frequency within the current view model

			WeakReferenceMessenger.Default.Register(
				this,
				(object r, ShowRelativeFrequencyChangedMessage m) =>
				{
					// This uses the same active-view filter as the weighting handler.
					if (m.ContentViewModel.Equals(avr.ActiveDocumentView?.ContentViewModel))
					{
						showRelativeFrequencyModel.IsChecked = m.ShowRelativeFrequency;
					}
				});

			// Register to listen for toggles in Input Distribution within the current view model

			WeakReferenceMessenger.Default.Register(
				this,
				(object r, ShowInputDistributionChangedMessage m) =>
				{
					if (m.ContentViewModel.Equals(avr.ActiveDocumentView?.ContentViewModel))
					{
						showInputDistributionModel.IsChecked = m.ShowInputDistribution;
					}
				});

			// Register to listen for toggles in regression line within the current view model

			WeakReferenceMessenger.Default.Register(
				this,
				(object r, ShowRegressionLineChangedMessage m) =>
				{
					if (m.ContentViewModel.Equals(avr.ActiveDocumentView?.ContentViewModel))
					{
						showRegressionLineModel.IsChecked = m.ShowRegressionLine;
					}
				});
		}

		/// <summary>
		/// The dialog launcher is kept from construction and is not read by the commands shown
		/// here.
		/// </summary>
		private IDialogLauncher dialogLauncher;

		/// <summary>
		/// The base class keeps avr, which every CanExecute check and command body uses to find the
		/// active document view.
		/// </summary>
		public ChartCommands(IActiveOpViewRetriever avr, IDialogLauncher dialogLauncher) : base(avr)
		{
			this.dialogLauncher = dialogLauncher;
		}

		/// <summary>
		/// This serves as a CanExecute check. It is false while not idle, or when the active view
		/// is not a DipsDocumentViewModel, because then the null name does not match the constant.
		/// </summary>
		public bool IsHistogram()
		{
			return IsIdleState() && (avr.ActiveDocumentView as DipsDocumentViewModel)?.Name == DipsDocumentViewModel.HISTOGRAM_CHART_VIEW_NAME;
		}

		public bool IsScatter()
		{
			return IsIdleState() && (avr.ActiveDocumentView as DipsDocumentViewModel)?.Name == DipsDocumentViewModel.SCATTER_CHART_VIEW_NAME;
		}

		/// <summary>
		/// This tests the type of the content view model rather than a view name, so any chart
		/// whose model implements IAppliesWeighting enables weighting.
		/// </summary>
		public bool AppliesWeighting()
		{
			return IsIdleState() && (avr.ActiveDocumentView as DipsDocumentViewModel)?.ContentViewModel is IAppliesWeighting;
		}

		public bool HasInputDistribution()
		{
			return IsIdleState() && (avr.ActiveDocumentView as DipsDocumentViewModel)?.ContentViewModel is IInputDistribution;
		}

		[RelayCommand(CanExecute = nameof(IsIdleState))]
		private void ChangeData()
		{
			// The command stops unless the active view is a DipsDocumentViewModel whose
			// processedDataVM and Project are both set.
			if (avr?.ActiveDocumentView as DipsDocumentViewModel is null or not DipsDocumentViewModel { processedDataVM: not null, Project: not null })
			{
				return;
			}

			// Even with valid project data, only chart content view models can change their data.
			if (avr.ActiveDocumentView?.ContentViewModel is not DipsChartViewModel vm)
			{
				return;
			}

			vm.ChangeChartData();
		}

		[RelayCommand(CanExecute = nameof(IsIdleState))]
		private void CopyData()
		{
			if (avr?.ActiveDocumentView?.ContentViewModel is DipsChartViewModel vm)
			{
				// Formatting the text and writing it to the clipboard are left to whatever
				// recipient handles this message.
				WeakReferenceMessenger.Default.Send(new CopyChartDataToClipboardMessage(vm));
			}
		}

		[RelayCommand(CanExecute = nameof(IsIdleState))]
		private void ChartInExcel()
		{
			if (avr?.ActiveDocumentView?.ContentViewModel is DipsChartViewModel vm)
			{
				WeakReferenceMessenger.Default.Send(new ExportChartToExcelMessage(vm));
			}
		}

		[RelayCommand(CanExecute = nameof(IsHistogram))]
		private void ShowRelativeFrequency()
		{
			// The histogram model's setter is the only place the flag changes. The toolbar's
			// checked state follows through the ShowRelativeFrequencyChangedMessage handler, not
			// here.
			if (avr?.ActiveDocumentView?.ContentViewModel is DipsHistogramChartUCViewModel vm)
			{
				vm.ShowRelativeFrequency = !vm.ShowRelativeFrequency;
			}
		}

		[RelayCommand(CanExecute = nameof(HasInputDistribution))]
		private void ShowInputDistribution()
		{
			if (avr?.ActiveDocumentView?.ContentViewModel is IInputDistribution vm)
			{
				vm.ShowInputDistribution = !vm.ShowInputDistribution;
			}
		}

		[RelayCommand(CanExecute = nameof(HasInputDistribution))]
		private void FilterDistributions()
		{
			// This is enabled by the same check as the input-distribution toggle, because both
			// need an IInputDistribution model.
			if (avr?.ActiveDocumentView?.ContentViewModel is IInputDistribution vm)
			{
				vm.ShowFilterDistributionsDialog();
			}
		}

		[RelayCommand(CanExecute = nameof(IsScatter))]
		private void ShowRegressionLine()
		{
			if (avr?.ActiveDocumentView?.ContentViewModel is DipsScatterChartUCViewModel vm)
			{
				vm.ShowRegressionLine = !vm.ShowRegressionLine;
			}
		}

		/// <summary>
		/// There is no CanExecute here, so this command stays enabled even when not idle, and it
		/// does nothing if the active view is not a chart.
		/// </summary>
		[RelayCommand]
		private void ZoomAll()
		{
			if (avr?.ActiveDocumentView?.ContentViewModel is DipsChartViewModel vm)
			{
				// ZoomAll is a delegate that may be unset, and in that case the call is skipped.
				vm.chartViewModel.ZoomAll?.Invoke();
			}
		}

		[RelayCommand]
		private void CopyChartImage()
		{
			// The image commands accept any chart view model, histogram or scatter.
			if (avr?.ActiveDocumentView?.ContentViewModel is not DipsChartViewModel vm)
			{
				return;
			}

			using MemoryStream ms = new(vm.EstimateImageCapacity());
			// When the write fails, nothing is sent and the stream is simply disposed.
			if (vm.WriteImageToStream(ms))
			{
				// The write leaves the position at the end, so the stream is rewound so that the
				// receiver reads the image from its first byte.
				ms.Seek(0, SeekOrigin.Begin);
				// Send runs its handlers synchronously, and the using declaration disposes the
				// stream when this method returns, so a recipient must read it during the call and
				// not keep it.
				WeakReferenceMessenger.Default.Send(new ImageStreamToClipboardMessage(ms));
			}
		}

		[RelayCommand(CanExecute = nameof(AppliesWeighting))]
		private void ApplyWeighting()
		{
			// This is guarded by AppliesWeighting, but the active view can change before the
			// command runs, so the type is checked again here.
			if (avr?.ActiveDocumentView?.ContentViewModel is not IAppliesWeighting vm)
			{
				return;
			}

			// The checkable model is not set here. It follows only through the
			// IsWeightedChangedMessage handler registered in CreateCommands.
			vm.ApplyWeighting = !vm.ApplyWeighting;
		}
	}
}
