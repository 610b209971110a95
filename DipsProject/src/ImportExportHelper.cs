/*
 * Moves sets, user planes, folds and annotation tools between the open project and their own files
 * on disk. Each operation first asks the default messenger for a dialog launcher, then shows an
 * open or save dialog filtered to one file kind. Imports check the chosen file's extension and
 * read its items. Entity imports also rename any ID that clashes with one already tracked. Each
 * import gathers one insert context per item and runs them all together as one named action.
 * Exports stop with a message when there is nothing to write; otherwise they pass every tracked
 * state to the matching file writer.
 */
using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DipsAPI;
using DipsData;
using DipsProject.ViewModels;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsProject;

/// <summary>
/// Holds no state of its own: every method reads the given manager and the messenger at call time,
/// so the methods can be called in any order and independently of each other.
/// </summary>
public static class ImportExportHelper
{
    /// <summary>
    /// Each filter is pairs of description and pattern separated by bars: the first pair shows only
    /// this file kind, the second lets the user pick any file, which the import extension check
    /// then has to catch.
    /// </summary>
    private const string setsFilterString = "Dips Sets files (*.setsdips)|*.setsdips|All Files (*.*)|*.*";
    private const string planesFilterString = "Dips Planes files (*.planesdips)|*.planesdips|All Files (*.*)|*.*";
    private const string foldsFilterString = "Dips Folds files (*.foldsdips)|*.foldsdips|All Files (*.*)|*.*";
    private const string toolsFilterString = "Dips Tools files (*.toolsdips)|*.toolsdips|All Files (*.*)|*.*";
    public static void ImportSets(EntityManager entityManager)
    {
        // The launcher comes from whichever recipient answers DialogLauncherRequestMessage on the
        // default WeakReferenceMessenger; with the toolkit's RequestMessage, reading Response when
        // no recipient replied throws.
        RequestMessage<IDialogLauncher> request = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>();
        IDialogLauncher dialogLauncher = request.Response;
        // When the dialog returns false the whole method ends with no change and no message.
        if (dialogLauncher.ShowOpenFileDialog(out IList<string> filePaths, setsFilterString))
        {
            // Only the first selected path is imported, even if the dialog returned several.
            string filePath = filePaths.First();
            // The comparison ignores case, so a name ending in ".SetsDips" is accepted; any other
            // extension, reachable through the All Files filter, goes to the error box instead.
            if (string.Equals(System.IO.Path.GetExtension(filePath), ".setsdips", System.StringComparison.OrdinalIgnoreCase))
            {
                List<ProtoReference<SetEntityInfo>> setProtoReferences = Dips9SetsFile.GetSets(filePath);

                // IDs are copied into a working list up front so names given to earlier items in
                // this same import also count as taken for later ones.
                List<string> existingIDs = entityManager.Sets.GetAllTrackedStates.Select(x => x.Value.ID).ToList();
                // Sized to the item count because exactly one context is added per imported set.
                List<IStateChangingActionContext> contexts = new List<IStateChangingActionContext>(setProtoReferences.Count);
                for (int i = 0; i < setProtoReferences.Count; i++)
                {
                    SetEntityInfo set = setProtoReferences[i].Value();
                    // A clashing set gets a fresh default name built from "Set" and the current
                    // list. Trace: tracked {A} and a file holding [A, A]. The first A is taken and
                    // is renamed to N1, which is added. The second A is still taken and gets a
                    // name drawn from a list that now holds N1.
                    if (NameGenerationHelper.IsNameTaken(set.ID, existingIDs))
                    {
                        string nextValidName = NameGenerationHelper.GetNextUniqueDefaultName("Set", existingIDs);
                        set.ID = nextValidName;
                        // Each window entry that is present is given the set's new ID, so a
                        // renamed set and its window keep matching IDs; absent windows are
                        // skipped.
                        if (set.SetWindowEntityInfo.CircularSetWindow is not null)
                        {
                            set.SetWindowEntityInfo.CircularSetWindow.ID = nextValidName;
                        }
                        if (set.SetWindowEntityInfo.CurvedSetWindow is not null)
                        {
                            set.SetWindowEntityInfo.CurvedSetWindow.ID = nextValidName;
                        }
                        if (set.SetWindowEntityInfo.WrappedFreehandSetWindow is not null)
                        {
                            set.SetWindowEntityInfo.WrappedFreehandSetWindow.ID = nextValidName;
                        }
                    }
                    // Added whether or not it was renamed, so a duplicate ID later in the file is
                    // caught against this one.
                    existingIDs.Add(set.ID);

                    // Insert receives the item's position in the file as its index and returns a
                    // context; the loop only collects these, and Do is called once after the loop.
                    IStateChangingActionContext ctx = entityManager.Sets.Insert(ProtoReference<SetEntityInfo>.Create(set), i);
                    contexts.Add(ctx);
                }

                // Append chains the contexts into one, which is renamed and then run with a single
                // Do, so the import is one named action rather than one per set.
                contexts.Aggregate((acc, next) => acc.Append(next)).Rename("Import sets").Do();
            }
            else
            {
                // The extension is written literally into the message so the user sees which one
                // is expected.
                dialogLauncher.ShowErrorMessageBox("Import Sets", $"Could not load file {filePath}. Ensure that the file extension is {".setsdips"}.");
            }
        }
    }
    public static void ExportSets(EntityManager entityManager)
    {
        RequestMessage<IDialogLauncher> request = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>();
        IDialogLauncher dialogLauncher = request.Response;
        // Checked before any dialog opens, so an empty project never reaches the save dialog.
        if (!entityManager.Sets.GetAllTrackedStates.Any())
        {
            dialogLauncher.ShowErrorMessageBox("Export Sets", "No sets to export.");
            return;
        }
        // The first argument is passed as the dialog's default name; a false return means
        // cancelled and nothing is written.
        if (dialogLauncher.ShowSaveFileDialog("Sets", setsFilterString, out string filePath))
        {
            // Every tracked state is written through its proto reference, in the order
            // GetAllTrackedStates yields them.
            Dips9SetsFile.WriteFile(entityManager.Sets.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList(), filePath);
        }
    }

    public static void ImportUserPlanes(EntityManager entityManager)
    {
        RequestMessage<IDialogLauncher> request = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>();
        IDialogLauncher dialogLauncher = request.Response;
        if (dialogLauncher.ShowOpenFileDialog(out IList<string> filePaths, planesFilterString))
        {
            string filePath = filePaths.First();
            if (string.Equals(System.IO.Path.GetExtension(filePath), ".planesdips", System.StringComparison.OrdinalIgnoreCase))
            {
                List<ProtoReference<PlaneEntityInfo>> protoReferences = Dips9PlanesFile.GetPlanes(filePath);

                // A user plane's ID lives on its nested Plane, so clashes are tested and renamed
                // there rather than on the entity itself.
                List<string> existingIDs = entityManager.UserPlanes.GetAllTrackedStates.Select(x => x.Value.Plane.ID).ToList();
                List<IStateChangingActionContext> contexts = new List<IStateChangingActionContext>(protoReferences.Count);
                for (int i = 0; i < protoReferences.Count; i++)
                {
                    PlaneEntityInfo userPlane = protoReferences[i].Value();
                    if (NameGenerationHelper.IsNameTaken(userPlane.Plane.ID, existingIDs))
                    {
                        // Same rename rule as for sets, with "Plane" as the base for the generated
                        // name; there are no window IDs to keep in step.
                        string nextValidName = NameGenerationHelper.GetNextUniqueDefaultName("Plane", existingIDs);
                        userPlane.Plane.ID = nextValidName;
                    }
                    // Kept in the working list so later planes from the same file cannot reuse it.
                    existingIDs.Add(userPlane.Plane.ID);

                    // Inserted at its file index and run later as part of the combined "Import
                    // user planes" action.
                    IStateChangingActionContext ctx = entityManager.UserPlanes.Insert(ProtoReference<PlaneEntityInfo>.Create(userPlane), i);
                    contexts.Add(ctx);
                }

                // One combined action for all planes.
                contexts.Aggregate((acc, next) => acc.Append(next)).Rename("Import user planes").Do();
            }
            else
            {
                dialogLauncher.ShowErrorMessageBox("Import Planes", $"Could not load file {filePath}. Ensure that the file extension is {".planesdips"}.");
            }
        }
    }
    public static void ExportUserPlanes(EntityManager entityManager)
    {
        RequestMessage<IDialogLauncher> request = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>();
        IDialogLauncher dialogLauncher = request.Response;
        if (!entityManager.UserPlanes.GetAllTrackedStates.Any())
        {
            dialogLauncher.ShowErrorMessageBox("Export User Planes", "No user planes to export.");
            return;
        }
        if (dialogLauncher.ShowSaveFileDialog("User Planes", planesFilterString, out string filePath))
        {
            Dips9PlanesFile.WriteFile(entityManager.UserPlanes.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList(), filePath);
        }
    }


    public static void ImportFolds(EntityManager entityManager)
    {
        RequestMessage<IDialogLauncher> request = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>();
        IDialogLauncher dialogLauncher = request.Response;
        if (dialogLauncher.ShowOpenFileDialog(out IList<string> filePaths, foldsFilterString))
        {
            string filePath = filePaths.First();
            if (string.Equals(System.IO.Path.GetExtension(filePath), ".foldsdips", System.StringComparison.OrdinalIgnoreCase))
            {
                // Holds fold references despite its name; each one is read, checked for clashes
                // and inserted like sets.
                List<ProtoReference<FoldEntityInfo>> setProtoReferences = Dips9FoldsFile.GetFolds(filePath);

                // Fold IDs are read straight from each tracked state's value.
                List<string> existingIDs = entityManager.Folds.GetAllTrackedStates.Select(x => x.Value.ID).ToList();
                List<IStateChangingActionContext> contexts = new List<IStateChangingActionContext>(setProtoReferences.Count);
                for (int i = 0; i < setProtoReferences.Count; i++)
                {
                    FoldEntityInfo fold = setProtoReferences[i].Value();
                    if (NameGenerationHelper.IsNameTaken(fold.ID, existingIDs))
                    {
                        // Clashing folds are renamed from the "Fold" base against the working
                        // list, which grows as the loop goes.
                        string nextValidName = NameGenerationHelper.GetNextUniqueDefaultName("Fold", existingIDs);
                        fold.ID = nextValidName;
                        // The wrapped freehand fold window takes the fold's new ID, so the two
                        // stay matched.
                        fold.FoldWindowEntityInfo.WrappedFreehandFoldWindow.ID = nextValidName;
                    }
                    existingIDs.Add(fold.ID);

                    IStateChangingActionContext ctx = entityManager.Folds.Insert(ProtoReference<FoldEntityInfo>.Create(fold), i);
                    contexts.Add(ctx);
                }

                // Runs every fold insert as one action named "Import folds".
                contexts.Aggregate((acc, next) => acc.Append(next)).Rename("Import folds").Do();
            }
            else
            {
                dialogLauncher.ShowErrorMessageBox("Import Folds", $"Could not load file {filePath}. Ensure that the file extension is {".foldsdips"}.");
            }
        }
    }
    public static void ExportFolds(EntityManager entityManager)
    {
        RequestMessage<IDialogLauncher> request = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>();
        IDialogLauncher dialogLauncher = request.Response;
        // Nothing is shown or written when no fold is tracked.
        if (!entityManager.Folds.GetAllTrackedStates.Any())
        {
            dialogLauncher.ShowErrorMessageBox("Export Folds", "No folds to export.");
            return;
        }
        if (dialogLauncher.ShowSaveFileDialog("Folds", foldsFilterString, out string filePath))
        {
            // Writes all tracked folds through their proto references.
            Dips9FoldsFile.WriteFile(entityManager.Folds.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList(), filePath);
        }
    }

    /// <summary>
    /// Reads tool entities from the file and inserts them into the given tool manager.
    /// </summary>
    public static void ImportTools(ToolManager toolManager)
    {
        RequestMessage<IDialogLauncher> request = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>();
        IDialogLauncher dialogLauncher = request.Response;
        if (dialogLauncher.ShowOpenFileDialog(out IList<string> filePaths, toolsFilterString))
        {
            string filePath = filePaths.First();
            if (string.Equals(System.IO.Path.GetExtension(filePath), ".toolsdips", System.StringComparison.OrdinalIgnoreCase))
            {
                // Tool names are not checked for clashes. Each tool kind is inserted at its file
                // index in its own collection, and all kinds share one undo step. A kind the manager
                // does not hold (a rosette's has no cone, pitch grid, measure angle or calculator
                // tools) is left out.
                AnnotativeTools2D tools = Dips9ToolsFile.GetTools(filePath);
                List<IStateChangingActionContext> contexts = new List<IStateChangingActionContext>();
                // The null test sits in the loop condition, so a missing collection gives zero
                // iterations and the file's entries of that kind are never read.
                for (int i = 0; toolManager.ConeTools is not null && i < tools.ConeToolEntities.Count; i++)
                {
                    contexts.Add(toolManager.ConeTools.Insert(ProtoReference<ConeToolEntityInfo>.Create(tools.ConeToolEntities[i]), i));
                }
                for (int i = 0; toolManager.PitchGridTools is not null && i < tools.PitchGridToolEntities.Count; i++)
                {
                    contexts.Add(toolManager.PitchGridTools.Insert(ProtoReference<PitchGridToolEntityInfo>.Create(tools.PitchGridToolEntities[i]), i));
                }
                // Trend line, text, arrow, line, polygon, polyline, rectangle and ellipse
                // collections are used without a null test, so the manager is expected to always
                // provide them.
                for (int i = 0; i < tools.TrendLineToolEntities.Count; i++)
                {
                    contexts.Add(toolManager.TrendLineTools.Insert(ProtoReference<TrendLineToolEntityInfo>.Create(tools.TrendLineToolEntities[i]), i));
                }
                for (int i = 0; toolManager.MeasureAngleTools is not null && i < tools.MeasureAngleToolEntities.Count; i++)
                {
                    contexts.Add(toolManager.MeasureAngleTools.Insert(ProtoReference<MeasureAngleToolEntityInfo>.Create(tools.MeasureAngleToolEntities[i]), i));
                }
                for (int i = 0; toolManager.LineIntersectionCalculatorTools is not null && i < tools.LineIntersectionCalculatorToolEntities.Count; i++)
                {
                    contexts.Add(toolManager.LineIntersectionCalculatorTools.Insert(ProtoReference<LineIntersectionCalculatorToolEntityInfo>.Create(tools.LineIntersectionCalculatorToolEntities[i]), i));
                }
                for (int i = 0; toolManager.PlaneIntersectionCalculatorTools is not null && i < tools.PlaneIntersectionCalculatorToolEntities.Count; i++)
                {
                    contexts.Add(toolManager.PlaneIntersectionCalculatorTools.Insert(ProtoReference<PlaneIntersectionCalculatorToolEntityInfo>.Create(tools.PlaneIntersectionCalculatorToolEntities[i]), i));
                }
                for (int i = 0; i < tools.TextToolEntities.Count; i++)
                {
                    contexts.Add(toolManager.TextTools.Insert(ProtoReference<TextToolEntityInfo>.Create(tools.TextToolEntities[i]), i));
                }
                for (int i = 0; i < tools.ArrowToolEntities.Count; i++)
                {
                    contexts.Add(toolManager.ArrowTools.Insert(ProtoReference<ArrowToolEntityInfo>.Create(tools.ArrowToolEntities[i]), i));
                }
                for (int i = 0; i < tools.LineToolEntities.Count; i++)
                {
                    contexts.Add(toolManager.LineTools.Insert(ProtoReference<LineToolEntityInfo>.Create(tools.LineToolEntities[i]), i));
                }
                for (int i = 0; i < tools.PolygonToolEntities.Count; i++)
                {
                    contexts.Add(toolManager.PolygonTools.Insert(ProtoReference<PolygonToolEntityInfo>.Create(tools.PolygonToolEntities[i]), i));
                }
                for (int i = 0; i < tools.PolylineToolEntities.Count; i++)
                {
                    contexts.Add(toolManager.PolylineTools.Insert(ProtoReference<PolylineToolEntityInfo>.Create(tools.PolylineToolEntities[i]), i));
                }
                for (int i = 0; i < tools.RectangleToolEntities.Count; i++)
                {
                    contexts.Add(toolManager.RectangleTools.Insert(ProtoReference<RectangleToolEntityInfo>.Create(tools.RectangleToolEntities[i]), i));
                }
                for (int i = 0; i < tools.EllipseToolEntities.Count; i++)
                {
                    contexts.Add(toolManager.EllipseTools.Insert(ProtoReference<EllipseToolEntityInfo>.Create(tools.EllipseToolEntities[i]), i));
                }
                // Aggregate needs at least one context: a file with no tools this manager holds
                // imports nothing.
                if (contexts.Count > 0)
                    contexts.Aggregate((acc, next) => acc.Append(next)).Rename("Import tools").Do();
            }
            else
            {
                dialogLauncher.ShowErrorMessageBox("Import Tools", $"Could not load file {filePath}. Ensure that the file extension is {".toolsdips"}.");
            }
        }
    }
    /// <summary>
    /// Writes every tool the manager tracks into one tools file.
    /// </summary>
    public static void ExportTools(ToolManager toolManager)
    {
        RequestMessage<IDialogLauncher> request = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>();
        IDialogLauncher dialogLauncher = request.Response;
        // The save dialog opens before any emptiness check, so an empty manager is reported only
        // after a path was chosen, and nothing is written then.
        if (dialogLauncher.ShowSaveFileDialog("Tools", toolsFilterString, out string filePath))
        {
            // If at least one tool of any kind is present, the file is written. Every kind the
            // manager holds is checked, and the same set is written below.
            if (!(
                toolManager.ConeTools?.GetAllTrackedStates.Any() == true ||
                toolManager.PitchGridTools?.GetAllTrackedStates.Any() == true ||
                toolManager.TrendLineTools.GetAllTrackedStates.Any() ||
                toolManager.TextTools.GetAllTrackedStates.Any() ||
                toolManager.ArrowTools.GetAllTrackedStates.Any() ||
                toolManager.LineTools.GetAllTrackedStates.Any() ||
                toolManager.PolygonTools.GetAllTrackedStates.Any() ||
                toolManager.PolylineTools.GetAllTrackedStates.Any() ||
                toolManager.EllipseTools.GetAllTrackedStates.Any() ||
                toolManager.RectangleTools.GetAllTrackedStates.Any() ||
                toolManager.MeasureAngleTools?.GetAllTrackedStates.Any() == true ||
                toolManager.LineIntersectionCalculatorTools?.GetAllTrackedStates.Any() == true ||
                toolManager.PlaneIntersectionCalculatorTools?.GetAllTrackedStates.Any() == true
                ))
            {
                dialogLauncher.ShowErrorMessageBox("Export Tools", "No tools to export.");
                return;
            }
            // Each optional collection that is missing is written as an empty list through ??
            // new(), so the written object has a list for every tool kind, empty or not.
            Dips9ToolsFile.WriteFile(new AnnotativeTools2D()
            {
                ConeToolEntities = toolManager.ConeTools?.GetAllTrackedStates.Select(x => x.Value).ToList() ?? new(),
                PitchGridToolEntities = toolManager.PitchGridTools?.GetAllTrackedStates.Select(x => x.Value).ToList() ?? new(),
                TrendLineToolEntities = toolManager.TrendLineTools.GetAllTrackedStates.Select(x => x.Value).ToList(),
                TextToolEntities = toolManager.TextTools.GetAllTrackedStates.Select(x => x.Value).ToList(),
                ArrowToolEntities = toolManager.ArrowTools.GetAllTrackedStates.Select(x => x.Value).ToList(),
                LineToolEntities = toolManager.LineTools.GetAllTrackedStates.Select(x => x.Value).ToList(),
                PolygonToolEntities = toolManager.PolygonTools.GetAllTrackedStates.Select(x => x.Value).ToList(),
                PolylineToolEntities = toolManager.PolylineTools.GetAllTrackedStates.Select(x => x.Value).ToList(),
                EllipseToolEntities = toolManager.EllipseTools.GetAllTrackedStates.Select(x => x.Value).ToList(),
                RectangleToolEntities = toolManager.RectangleTools.GetAllTrackedStates.Select(x => x.Value).ToList(),
                MeasureAngleToolEntities = toolManager.MeasureAngleTools?.GetAllTrackedStates.Select(x => x.Value).ToList() ?? new(),
                LineIntersectionCalculatorToolEntities = toolManager.LineIntersectionCalculatorTools?.GetAllTrackedStates.Select(x => x.Value).ToList() ?? new(),
                PlaneIntersectionCalculatorToolEntities = toolManager.PlaneIntersectionCalculatorTools?.GetAllTrackedStates.Select(x => x.Value).ToList() ?? new(),
            }, filePath);
        }
    }
}
