/*
 * Backs a dialog that exports one DFN, or every DFN in the project, to files in a folder the user
 * picks. The constructor builds the selectable list from the project's DFN realization templates,
 * appends an "All DFNs" entry with no trackable, and picks defaults for the selection, format and
 * base file name. Pressing OK runs the export, and the dialog closes through the base action only
 * when the export succeeds. With one realization each DFN is written from its current generated
 * geometry. With more, it is realized again with new seeds. The output is either a CSV fracture
 * table or mesh bytes from GeometryIO.
 */
using LORRAVIA.CommonCode;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsAPI.DipsModel;
using GeometryIO;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DipsProject.ViewModels.BaecherDFNWizard;

public partial class ExportDfnGeometryDialogVM : DialogViewModelBase, IOkCancelDialogViewModel
{
	public const string DfnNameReplace = "{dfn}";
	public const string DfnCountReplace = "{count}";
	/// <summary>
	/// Count of real DFN entries, taken before "All DFNs" is appended; it scales the displayed
	/// export count when that entry is selected.
	/// </summary>
	private readonly int _dfnItemCount;
	private readonly DipsUnitsVM _unitsVm;

	/// <summary>
	/// A selected item with a null TrackableOrNull means all DFNs; changes refresh the count text
	/// and, through OnSelectedDfnItemChanged, the OK command's enabled state.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(NumberOfDfnsToExportDisplay))]
	private ExportDfnListItem? selectedDfnItem;
	[ObservableProperty]
	private ExportGeometryFormatOption selectedExportFormat = null!;

	private static IReadOnlyList<ExportGeometryFormatOption> CreateExportFormatOptions()
	{
		var telerikFilter =
			"RSGEOMOBJ (*.rsgeomobj)|*.rsgeomobj" +
			"|OBJ (*.obj)|*.obj" +
			"|STL (*.stl)|*.stl" +
			"|PLY (*.ply)|*.ply" +
			"|OFF (*.off)|*.off" +
			"|DXF (*.dxf)|*.dxf" +
			"|DWG (*.dwg)|*.dwg" +
			"|SHP (*.shp)|*.shp" +
			"|CSV (*.csv)|*.csv";
		// The filter alternates description and pattern, so odd indices keep the patterns
		// "*.rsgeomobj", "*.obj" and so on, giving nine options in listed order.
		return [.. telerikFilter.Split('|').Where((x, i) => i % 2 == 1).Select(x => new ExportGeometryFormatOption(x))];
	}

	public override string DefaultTitle => "Export DFN";
	public override string OkButtonText => "Select Folder";

	public IReadOnlyList<ExportDfnListItem> DfnItems { get; }
	public IReadOnlyList<ExportGeometryFormatOption> ExportFormatOptions { get; } = CreateExportFormatOptions();

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(NumberOfDfnsToExportDisplay))]
	private int numberOfRealizations = 1;
	[ObservableProperty]
	private string exportBaseName = "";

	public ExportDfnGeometryDialogVM(Project project, ITrackableSetItem<DFNRealizationTemplate>? defaultTrackable, bool selectAllDfns = false)
	{
		_unitsVm = project.UnitsVM;

		var dfnItems = project.DFNSetRealizationTemplates.GetAllTrackedStates
			.Select(x =>
			{
				// Null or blank names fall back to "DFN".
				var name = x.GetValueRaw().Name?.Trim();
				if (string.IsNullOrEmpty(name))
				{
					name = "DFN";
				}
				return new ExportDfnListItem(name, x);
			})
			.ToList();
		_dfnItemCount = dfnItems.Count;
		// The catch-all entry is always last, so the list is never empty even for a project
		// without DFNs.
		dfnItems.Add(new ExportDfnListItem("All DFNs", null));
		DfnItems = dfnItems;

		if (selectAllDfns && dfnItems.Count > 0)
		{
			SelectedDfnItem = dfnItems[^1];
		}
		else
		{
			// Matching compares the trackable by reference; if nothing matches, the first item is
			// used, which is "All DFNs" when the project has no DFNs.
			SelectedDfnItem = defaultTrackable is null
				? null
				: dfnItems.FirstOrDefault(x => x.TrackableOrNull == defaultTrackable);
			SelectedDfnItem ??= dfnItems.FirstOrDefault();
		}

		SelectedExportFormat = ExportFormatOptions.FirstOrDefault()!;

		var defaultBaseName = "Untitled Project";
		// The project file name without extension becomes the base, e.g. "Slope.dips" gives
		// "Slope"; a null or empty path gives "Untitled Project".
		ExportBaseName = (project.FilePath?.Length ?? 0) <= 0 ? defaultBaseName : Path.GetFileNameWithoutExtension(project.FilePath) ?? defaultBaseName;
	}

	public string NumberOfDfnsToExportDisplay
	{
		get
		{
			var numSets = 1;
			// Example: with three DFNs, "All DFNs" selected and 4 realizations this shows "12"; a
			// single DFN with 4 realizations shows "4".
			if (SelectedDfnItem?.TrackableOrNull == null)
			{
				numSets = _dfnItemCount;
			}
			return (NumberOfRealizations * numSets).ToString(CultureInfo.CurrentCulture);
		}
	}

	partial void OnSelectedDfnItemChanged(ExportDfnListItem? value)
	{
		OkayCommand.NotifyCanExecuteChanged();
	}

	public override bool CanOkay()
	{
		// OK is enabled only while some item is selected.
		return base.CanOkay() && SelectedDfnItem != null;
	}

	public override void OkayAction()
	{
		// A failed or abandoned export returns early so the dialog stays open.
		var success = ExportGeometryOnOk();
		if (!success)
		{
			return;
		}

		base.OkayAction();
	}

	/// <summary>
	/// Points are flattened into X,Y,Z triples so vertex k occupies components 3k to 3k+2, matching
	/// the triangle indices copied unchanged.
	/// </summary>
	private MeshIO _set2MeshIO(DFNSetRealizationTemplate set)
	{
		return new MeshIO
		{
			Name = set.Name,
			Color = set.Color,
			Triangle3Indices = [.. set.Gen_Model.TriangleIndices],
			Vertex3Components = [
				.. set.Gen_Model.Points.SelectMany(x => new[] { x.X, x.Y, x.Z })
			]
		};
	}

	/// <summary>
	/// Produces one mesh per set, in set order, each named and colored after its set.
	/// </summary>
	private MeshIO[] _dfn2Meshes(DFNRealizationTemplate dfn)
	{
		MeshIO[] meshes = new MeshIO[dfn.Sets.Count];
		for (int i = 0; i < dfn.Sets.Count; ++i)
		{
			var set = dfn.Sets[i];
			var mesh = _set2MeshIO(set);
			meshes[i] = mesh;
		}

		return meshes;
	}

	private bool ExportGeometryOnOk()
	{
		if (SelectedDfnItem is null)
		{
			return false;
		}

		// Null when the "All DFNs" entry is selected, which makes the export cover every listed
		// DFN.
		var sourceDfnVm = SelectedDfnItem.TrackableOrNull?.GetValueRaw();

		// The dialog launcher is obtained by a messenger request; declining the folder picker ends
		// the export with false.
		var dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;
		if (!dialogLauncher.ShowPickFolderDialog(out var pickedFilePath, ""))
		{
			return false;
		}

		var addedFilesSuccessfully = false;
		var extension = (selectedExportFormat?.ExtensionWithDot ?? ".rsgeomobj").ToLowerInvariant();
		var geometryExtension = GeometryIO.GeometryIO.GeometryExtensionFromFileName(extension);
		// For CSV the flag only selects the CSV branch in the loops below; GeometryIO's result is
		// not checked, while every other extension must be one GeometryIO recognizes.
		if (extension == ".csv")
		{
			addedFilesSuccessfully = true;
		}
		else if (geometryExtension == GeometryExtension.Error)
		{
			dialogLauncher.ShowErrorMessageBox(DefaultTitle, "Invalid export format");
			return false;
		}
		var dfnVms = new List<DFNRealizationTemplate>();
		if (sourceDfnVm == null)
		{
			foreach (var dfnItem in DfnItems)
			{
				if (dfnItem.TrackableOrNull != null)
				{
					dfnVms.Add(dfnItem.TrackableOrNull.GetValueRaw());
				}
			}
		}
		else
		{
			dfnVms.Add(sourceDfnVm);
		}

		for (int i = 0; i < dfnVms.Count; ++i)
		{
			var dfn = dfnVms[i];
			// Example: DFNs named A, B, A give file name parts A_1, B and A_3.
			var dfnFileName = dfnVms.Count(d => d.Name == dfn.Name) > 1 ? $"{dfn.Name}_{i + 1}" : dfn.Name;
			// Zero or one realization writes the DFN's existing generated data without realizing
			// it again.
			if (NumberOfRealizations <= 1)
			{
				byte[] geomBytes;
				if (addedFilesSuccessfully)
				{
					var ms = new MemoryStream();
					if (!WriteDfnCsv(dfn, ms, _unitsVm))
					{
						return false;
					}
					geomBytes = ms.ToArray();
				}
				else
				{
					var geom = _dfn2Meshes(dfn);
					if (!GeometryIO.GeometryIO.MeshWrite(geometryExtension, geom, out geomBytes))
					{
						return false;
					}
				}
				// Files are named base_name plus extension; DFNs sharing a name get a 1-based
				// position suffix.
				var fileName = Path.Combine(pickedFilePath, $"{ExportBaseName}_{dfnFileName}") + extension;

				File.WriteAllBytes(fileName, geomBytes);
			}
			else
			{
				// Deep clone dfn preserving big-data references so each realization gets its own Seed
				// but avoids cloning potentially large Big__ properties.
				var clonedSeedDfn = DFNRealizationTemplateOps.DeepClonePreservingBigData(dfn);
				// The same clone is realized again on each pass with a new seed, so its result is
				// captured as meshes or as a further clone before the next pass overwrites it.
				var random = new Random();
				var geoms = new MeshIO[NumberOfRealizations][];
				var dfns = new DFNRealizationTemplate[NumberOfRealizations];
				for (int j = 0; j < NumberOfRealizations; ++j)
				{
					clonedSeedDfn.Seed = random.Next();
					// A false result stops the whole export; files already written for earlier
					// DFNs remain.
					if (!DFNBaecherWizardVM.RunRealizeWithProgress(clonedSeedDfn, "Exporting DFN realizations...", "Exporting DFN"))
					{
						return false;
					}
					if (addedFilesSuccessfully)
					{
						// Keep a full realization clone (with generated geometry) for CSV export.
						dfns[j] = DFNRealizationTemplateOps.DeepClonePreservingBigData(clonedSeedDfn);
					}
					else
					{
						geoms[j] = _dfn2Meshes(clonedSeedDfn);
					}
				}

				// Files are written only after every realization has been generated, with a
				// 1-based index, e.g. "Slope_Joints_2.obj".
				for (int j = 0; j < NumberOfRealizations; ++j)
				{
					var fileName = Path.Combine(pickedFilePath, $"{ExportBaseName}_{dfnFileName}_{j + 1}") + extension;
					byte[] geomBytes;
					if (addedFilesSuccessfully)
					{
						var ms = new MemoryStream();
						if (!WriteDfnCsv(dfns[j], ms, _unitsVm))
						{
							return false;
						}

						geomBytes = ms.ToArray();
					}
					else
					{
						var geom = geoms[j];
						if (!GeometryIO.GeometryIO.MeshWrite(geometryExtension, geom, out geomBytes))
						{
							return false;
						}
					}

					File.WriteAllBytes(fileName, geomBytes);
				}
			}
		}

		return true;

	}

	/// <summary>
	/// Writes a header row, then one row per generated fracture across all sets; IDs run from 1
	/// without restarting per set, and lengths pass through DfnSiLength.ToProject to project units.
	/// </summary>
	private static bool WriteDfnCsv(DFNRealizationTemplate dfn, System.IO.Stream stream, DipsUnitsVM unitsVm)
	{
		void AddRow(StreamWriter sb, object[] data)
		{
			for (var i = 0; i < data.Length; i++)
			{
				if (i > 0)
				{
					sb.Write(", ");
				}
				// Values are written with invariant culture formatting.
				sb.Write(Convert.ToString(data[i], CultureInfo.InvariantCulture));
			}
			// Each row holds values joined by ", " and ends with Environment.NewLine.
			sb.Write(Environment.NewLine);
		}

		// The writer is flushed but not disposed, so the caller's memory stream stays usable for
		// ToArray.
		var writer = new StreamWriter(stream);
		var lengthUnitSymbol = unitsVm.LengthUnitDefinition.Unit;
		AddRow(writer, [
			"Fracture ID",
			"DFN Set Name",
			"X (center)",
			"Y (center)",
			"Z (center)",
			"Dip (degrees)",
			"Dip Direction (degrees)",
			$"Size ({lengthUnitSymbol})",
			$"Fracture Area ({lengthUnitSymbol}^2)",
			"Sides",
			"Elongation Ratio",
			"Elongation Angle (degrees)",
			"Rotation (degrees)",
		]);
		int fractureID = 0;
		for (int i = 0; i < dfn.Sets.Count; i++)
		{
			foreach (var x in dfn.Sets[i].Gen_Fractures)
			{
				fractureID += 1;
				// Area is measured on the polygon ShapeGenerator builds for the fracture.
				var fractureArea = DfnRealizationBuildingHandle.ShapeGenerator.GetPolygonArea(
					DfnRealizationBuildingHandle.ShapeGenerator.GenerateShape(x)
				);
				AddRow(writer, [
					fractureID,
					dfn.Sets[i].Name,
					DfnSiLength.ToProject(x.Location.X, unitsVm),
					DfnSiLength.ToProject(x.Location.Y, unitsVm),
					DfnSiLength.ToProject(x.Location.Z, unitsVm),
					x.DipDeg,
					x.DirectionDeg,
					DfnSiLength.ToProject(x.Scale, unitsVm),
					DfnSiLength.ToProject(DfnSiLength.ToProject(fractureArea, unitsVm), unitsVm),
					x.Sides,
					x.Elongation,
					x.ElongationAngle,
					x.PoleRotation,
				]);
			}
		}

		writer.Flush();

		return true;
	}

	/// <summary>
	/// Concatenates set models into one soup, shifting each set's triangle indices by the points
	/// already merged: with sets of 4 and 3 points, index 0 of the second set becomes 4. A null
	/// model counts as empty.
	/// </summary>
	private static TriangleSoup _mergeSetModels(IReadOnlyList<DFNSetRealizationTemplate> sets)
	{
		var merged = new TriangleSoup();
		var vertexOffset = 0;

		foreach (var set in sets)
		{
			var model = set.Gen_Model ?? new TriangleSoup();

			foreach (var point in model.Points)
			{
				merged.Points.Add(point);
			}

			foreach (var index in model.TriangleIndices)
			{
				merged.TriangleIndices.Add(index + vertexOffset);
			}

			vertexOffset += model.Points.Count;
		}

		return merged;
	}
}
