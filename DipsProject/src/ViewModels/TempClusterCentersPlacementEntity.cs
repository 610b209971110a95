/*
 * Temporary entity used while cluster centers are placed for a manual cluster analysis. It starts
 * from the settings' initial guesses and keeps the centers in its own list. It reports the outcome
 * through the Added callback: true when placement finishes, false when it is cancelled. Done and
 * Cancel items appear in the context menu only while IsPlacing is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsProject.ViewModels.EntityViewModels;
using DipsData.BearingData;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;
using TrendPlunge = DipsData.BearingData.TrendPlunge;

namespace DipsProject.ViewModels
{
	public partial class TempClusterCentersPlacementEntity : ObservableValidator, IVisibilityObject, IGraphicallyEditableObject, IContextMenuProvider
	{
		#region Notifications
		public Action<bool>? Added;
		#endregion

		#region Visibility
		[ObservableProperty]
		private bool isVisible = true;

		[ObservableProperty]
		private bool isParentVisible = true;
		#endregion

		#region Data
		[ObservableProperty]
		private bool isPlacing;

		[ObservableProperty]
		private eEntityMode entityMode;

		[ObservableProperty]
		private ManualClusterAnalysisSettings options;

		[ObservableProperty]
		private List<TrendPlunge> clusterCenters;
		#endregion

		#region Constructor/Destructor
		public TempClusterCentersPlacementEntity(ManualClusterAnalysisSettings options)
		{
			this.Options = options;
			// Each initial guess becomes a new TrendPlunge built from its trend and plunge in
			// radians, so editing ClusterCenters leaves options.InitialGuesses unchanged.
			this.ClusterCenters = options.InitialGuesses.Select(x => new TrendPlunge(x.Trend.AngleRadians, x.Plunge.AngleRadians)).ToList();
		}
		#endregion

		#region Methods
		[RelayCommand(CanExecute = nameof(CanFinishPlacement))]
		private void FinishPlacement()
		{
			// The mode is set to Idle before Added fires, so the listener already sees the entity
			// as idle.
			EntityMode = eEntityMode.Idle;
			Added?.Invoke(true);
		}

		/// <summary>
		/// Finishing needs at least one center; with an empty list, the finish command cannot
		/// execute.
		/// </summary>
		private bool CanFinishPlacement()
		{
			return ClusterCenters.Count > 0;
		}

		[RelayCommand]
		private void CancelPlacement()
		{
			EntityMode = eEntityMode.Idle;
			Added?.Invoke(false);
		}
		#endregion

		#region GraphicallyEditableObject
		public string Name => "Fuzzy Cluster Analysis";
		#endregion

		#region IContextMenuProvider
		public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
		{
			List<ContextMenuItemModel> items = new();

			if (IsPlacing)
			{
				items.Add(ContextMenuBuilder.CreateDoneItem(FinishPlacementCommand, IconLibraryMap.EditCheck.Name));
				items.Add(ContextMenuBuilder.CreateCancelItem(CancelPlacementCommand, IconLibraryMap.EditCancel.Name));
			}

			return items;
		}
		#endregion
	}
}
