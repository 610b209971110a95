/*
 * Runs three stereonet commands: freehand set window, freehand fold window and rosette options.
 * The set and fold commands add a temporary primary window to the active coordinate-system view
 * model and wait for its Added event. The handler for that event adds a secondary window, idles
 * both windows and opens a dialog. The dialog's Closing handler appends a new entity on OK,
 * removes both temporary windows and returns the operation manager to idle. The rosette command
 * only subscribes to its dialog's Closing event. Each method returns a new CommandHandle at once,
 * and the work happens later in these event handlers.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using AppAPI;
using DipsProject.ViewModels;
using DipsProject.ViewModels.EntityViewModels;
using DipsAPI;
using LORRAVIA.CommonCode;

namespace DipsProject;
public sealed partial class StereonetCommands : CommandList
{

	#region Set Commands	

	public CommandHandle BeginFreehandSet(DipsProject.ViewModels.Interfaces.IEntityMode viewModel, ProjectOperationManager operationMgr)
	{
		// Declared as null first so the lambda assigned below can refer to itself when it
		// unsubscribes.
		Action<bool>? handler = null;

		Project proj = operationMgr.ActiveDocument;

		var stereonetCVM = viewModel.ActiveEntityCoordinateSystemViewModel;
		TempWindowEntity tempSecondarySetWindowEntity;

		var defaultOptions = proj.DefaultDataFactory.GetDefault<SetStatisticsSettings>();
		// This local factory is called once for the primary and once for the secondary window, so
		// each gets its own empty freehand window, the set colour and a freshly requested default
		// name.
		EntityManager.TempSetWindowInfo NewTempSetWindowInfo() => new(proj.EntityColorDisplayOptions.Value.SetColor, proj.entityManager.GetNextUniqueDefaultSetName(),
			new DipsData.FeatureAnalysis.FreehandWindow(new System.Collections.Generic.List<DipsData.BearingData.TrendPlunge>(), false), defaultOptions);

		TempWindowEntity tempPrimarySetWindowEntity = stereonetCVM.SetManager.AddTempSetWindow(NewTempSetWindowInfo());

		// When canvas is clicked, new secondary set window entity/view model is added,
		// active command is canceled, and new command is started
		handler = (success) =>
		{
			tempSecondarySetWindowEntity = stereonetCVM.SetManager.AddTempSetWindow(NewTempSetWindowInfo());

			// Stop orienting pole window,
			// change primary and new sec window into idle state
			tempPrimarySetWindowEntity.EntityMode = eEntityMode.Idle;
			tempSecondarySetWindowEntity.EntityMode = eEntityMode.Idle;

			// The last argument checks names: it returns true only when no tracked set already has
			// that ID, compared without case, so "joint a" is refused if "Joint A" exists.
			var dialogVM = new FreehandSetWindowDialogVM(tempPrimarySetWindowEntity, tempSecondarySetWindowEntity, defaultOptions, proj.ReportingOrientationConvention, (name) =>
			{
				return !proj.entityManager.Sets.GetAllTrackedStates.Any(x =>
					string.Equals(x.Value.ID, name, StringComparison.OrdinalIgnoreCase));
			});

			dialogVM.Closing += (o, e) =>
			{
				if (dialogVM.DialogResult)
				{
					// On OK, the dialog's name, colour and window model become a new set entity,
					// and Do() applies the append.
					var protoRef = ProtoReference<SetEntityInfo>.Create( new SetEntityInfo()
					{
						Color = dialogVM.EntityColor,
						ID = dialogVM.Name,
						SetWindowEntityInfo = dialogVM.GetModel()
					});

					proj.entityManager.Sets.Append(protoRef).Do();
				}

				// Remove all temp windows
				stereonetCVM.SetManager.RemoveTempSetWindow(tempPrimarySetWindowEntity);
				stereonetCVM.SetManager.RemoveTempSetWindow(tempSecondarySetWindowEntity);

				operationMgr?.OperationManager?.SetIdleState();
			};

			dialogLauncher.ShowDialog(dialogVM, false, false);

			// Unsubscribing after the first Added event makes the handler run once, so a later
			// event cannot open a second dialog.
			tempPrimarySetWindowEntity.Added -= handler;
		};

		tempPrimarySetWindowEntity.Added += handler;

		return new CommandHandle();
	}
	#endregion



	#region Fold Commands
	public CommandHandle BeginFreehandFold(DipsProject.ViewModels.Interfaces.IEntityMode viewModel, ProjectOperationManager operationMgr)
	{
		Action<bool>? handler = null;

		// local copy of current project for the duration of this command
		Project proj = operationMgr.ActiveDocument;

		var stereonetCVM = viewModel.ActiveEntityCoordinateSystemViewModel;

		EntityManager.TempFoldWindowInfo NewTempFoldWindowInfo() => new(proj.EntityColorDisplayOptions!.Value.Fold, proj.entityManager.GetNextUniqueDefaultFoldName(),
			new DipsData.FeatureAnalysis.FreehandWindow(new System.Collections.Generic.List<DipsData.BearingData.TrendPlunge>(), false));

		TempWindowEntity tempPrimaryFoldWindowEntity = stereonetCVM.FoldManager.AddTempFoldWindow(NewTempFoldWindowInfo());

		// The secondary info is built here, before any click, so its default name is taken when
		// the command starts.
		EntityManager.TempFoldWindowInfo tempSecondaryFoldWindowInfo = NewTempFoldWindowInfo();

		// When canvas is clicked, new secondary set window entity/view model is added,
		// active command is canceled, and new command is started
		handler = (success) =>
		{
			// If the primary window was not added, it is removed and the command goes idle without
			// showing a dialog.
			if (!success)
			{
				stereonetCVM.FoldManager.RemoveTempFoldWindow(tempPrimaryFoldWindowEntity);
				operationMgr?.OperationManager?.SetIdleState();
				return;
			}
			else
			{
				var tempSecondaryFoldWindowEntity = stereonetCVM.FoldManager.AddTempFoldWindow(tempSecondaryFoldWindowInfo);

				// Stop orienting pole window,
				// change primary and new sec window into idle state
				tempPrimaryFoldWindowEntity.EntityMode = eEntityMode.Idle;
				tempSecondaryFoldWindowEntity.EntityMode = eEntityMode.Idle;

				var dialogVM = new FreehandFoldWindowDialogVM(tempPrimaryFoldWindowEntity, tempSecondaryFoldWindowEntity, proj.ReportingOrientationConvention, (name) =>
				{
					// Same name check as for sets, but against tracked folds.
					return !proj.entityManager.Folds.GetAllTrackedStates.Any(x =>
					string.Equals(x.Value.ID, name, StringComparison.OrdinalIgnoreCase));
				});

				dialogVM.Closing += (o, e) =>
				{
					if (dialogVM.DialogResult)
					{
						var protoRef = ProtoReference<FoldEntityInfo>.Create(new FoldEntityInfo()
						{
							ID = dialogVM.Name,
							Color = dialogVM.EntityColor,
							FoldWindowEntityInfo = dialogVM.GetModel()
						});

						proj.entityManager.Folds.Append(protoRef).Do();
					}

					// Remove all temp windows
					stereonetCVM.FoldManager.RemoveTempFoldWindow(tempPrimaryFoldWindowEntity);
					stereonetCVM.FoldManager.RemoveTempFoldWindow(tempSecondaryFoldWindowEntity);

					operationMgr?.OperationManager?.SetIdleState();
				};

				dialogLauncher.ShowDialog(dialogVM, false, false);
			}

			// This line runs after the if and after the else, so the handler is detached either
			// way.
			tempPrimaryFoldWindowEntity.Added -= handler;
		};

		tempPrimaryFoldWindowEntity.Added += handler;

		return new CommandHandle();
	}
	#endregion

	#region Rosette
	public CommandHandle BeginRosette(RosetteOptionsDialogVM viewModel, ProjectOperationManager operationMgr)
	{
		// The settings are the active rosette view's; the dialog was built from them, so it opens
		// showing what is saved now.
		var settings = ((DipsRosetteUCViewModel)avr.ActiveDocumentView!.ContentViewModel).settings;

		EventHandler? handler = null;
		handler = (o, e) =>
		{
			if (viewModel.DialogResult)
			{
				// The rosette options are written into the settings only on OK, and the operation
				// manager goes idle either way.
				settings.SetState(viewModel.RosetteOptionsVM.GetModel()).Do();
			}

			operationMgr?.OperationManager?.SetIdleState();
		};

		viewModel.Closing += handler;

		return new CommandHandle();
	}
	#endregion

}
