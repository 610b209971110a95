using System;
using System.Collections.Generic;
using System.IO;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DipsProject.ViewModels.EntityViewModels;
using DipsData;
using DipsAPI;
using AppAPI;

namespace DipsProject
{
    // Request to launch the progress window and run the computation for clusters
    public class LaunchProgressWindowMessage
    {
        public LaunchProgressWindowMessage() { }
    }

    // Request to copy an image stream to the clipboard
    public class ImageStreamToClipboardMessage
    {
        public MemoryStream stream { get; }
        /// <summary>
        /// The stream is passed by reference, not copied. Its position and lifetime are shared
        /// between sender and receiver, so neither side should dispose it while the other still
        /// reads it.
        /// </summary>
        public ImageStreamToClipboardMessage(MemoryStream stream)
        {
            this.stream = stream;
        }
    }

    /// <summary>
    /// Message to request exporting an image to a file
    /// </summary>
    public class ExportImageToFileMessage
    {
        public MemoryStream Stream { get; }
        public string FilePath { get; }

        /// <summary>
        /// Stream and FilePath travel together, and the message does not write the file itself.
        /// Writing is left to the receiver.
        /// </summary>
        public ExportImageToFileMessage(MemoryStream stream, string filePath)
        {
            Stream = stream;
            FilePath = filePath;
        }
    }


    /// <summary>
    /// Message to request an image capture from a specific ViewModel (e.g., Cut Slice)
    /// </summary>
    public class RequestImageCaptureMessage
    {
        public readonly object ContentViewModel;
        public readonly Action<MemoryStream> Callback;

        /// <summary>
        /// The target view model is passed as object, so receivers must compare it against their
        /// own instance to tell whether the request is theirs. The result comes back through
        /// Callback, not through the message.
        /// </summary>
        public RequestImageCaptureMessage(object contentViewModel, Action<MemoryStream> callback)
        {
            ContentViewModel = contentViewModel;
            Callback = callback;
        }
    }

    /// <summary>
    /// Message to notify other viewModels that the project is dirty (unsaved changes) 
    /// or clean.
    /// </summary>
    public class ProjectIsModifiedChangedMessage
    {
        /// <summary>
        /// IsModified is true for unsaved changes and false once the project is clean. It reports
        /// the new state, not a toggle, so receiving it twice has the same effect.
        /// </summary>
        public ProjectIsModifiedChangedMessage(bool isModified)
        {
            IsModified = isModified;
        }

        public bool IsModified { get; }
    }


    /// <summary>
    /// Message to request export of chart to Excel 
    /// </summary>
    public class ExportChartToExcelMessage
    {
        public DipsChartViewModel chartViewModel { get; }
        /// <summary>
        /// The chart view model reference is handed over as is. The receiver reads the chart's data
        /// at handling time, not at the time of sending.
        /// </summary>
        public ExportChartToExcelMessage(DipsChartViewModel chartViewModel)
        {
            this.chartViewModel = chartViewModel;
        }
    }
    /// <summary>
    /// Message to request copy of chart to clipboard
    /// </summary>
    public class CopyChartDataToClipboardMessage
    {
        public DipsChartViewModel chartViewModel { get; }
        public CopyChartDataToClipboardMessage(DipsChartViewModel chartViewModel)
        {
            this.chartViewModel = chartViewModel;
        }

    }

    // Message to indicate that the IsWeighted property has changed
    public class IsWeightedChangedMessage
    {
        public readonly bool IsWeighted;
        public readonly object ContentViewModel;

        /// <summary>
        /// ContentViewModel names the view whose option changed. The same pattern is used by the
        /// messages below, so one view's toggle can be told apart from another's.
        /// </summary>
        public IsWeightedChangedMessage(bool isWeighted, object contentViewModel)
        {
            IsWeighted = isWeighted;
            ContentViewModel = contentViewModel;
        }
    }

    // Message to indicate that the ShowRelativeFrequency property has changed
    public class ShowRelativeFrequencyChangedMessage
    {
        public readonly bool ShowRelativeFrequency;
        public readonly object ContentViewModel;

        public ShowRelativeFrequencyChangedMessage(bool showRelativeFrequency, object contentViewModel)
        {
            ShowRelativeFrequency = showRelativeFrequency;
            ContentViewModel = contentViewModel;
        }
    }

    // Message to indicate that the ShowInputDistribution property has changed
    public class ShowInputDistributionChangedMessage
    {
        public readonly bool ShowInputDistribution;
        public readonly object ContentViewModel;

        public ShowInputDistributionChangedMessage(bool showInputDistribution, object contentViewModel)
        {
            ShowInputDistribution = showInputDistribution;
            ContentViewModel = contentViewModel;
        }
    }

    // Message to indicate that the ShowRegressionLine property has changed
    public class ShowRegressionLineChangedMessage
    {
        public readonly bool ShowRegressionLine;
        public readonly object ContentViewModel;

        public ShowRegressionLineChangedMessage(bool showRegressionLine, object contentViewModel)
        {
            ShowRegressionLine = showRegressionLine;
            ContentViewModel = contentViewModel;
        }
    }

    // Message to indicate that the vector mode of discontinuity vectors has changed
    public class VectorModeChangedMessage
    {
        public readonly eVectorMode VectorMode;
        public readonly object ContentViewModel;

        public VectorModeChangedMessage(eVectorMode vectorMode, object contentViewModel)
        {
            VectorMode = vectorMode;
            ContentViewModel = contentViewModel;
        }
    }

    // Message to indicate that the projection mode of a stereonet has changed
    public class ProjectionModeChangedMessage
    {
        public readonly StereonetProjectionMode ProjectionMode;
        public readonly object ContentViewModel;

        public ProjectionModeChangedMessage(StereonetProjectionMode projectionMode, object contentViewModel)
        {
            ProjectionMode = projectionMode;
            ContentViewModel = contentViewModel;
        }
    }

    // Message to indicate to open either the Add or Edit Traverse definition dialog
    public class EditTraverseRequestMessage : ValueChangedMessage<string>
    {
        /// <summary>
        /// Value holds the traverse ID. Whether the Add or the Edit dialog opens depends on how the
        /// receiver treats that ID.
        /// </summary>
        public EditTraverseRequestMessage(string traverseID) : base(traverseID) { }
    }

    // Message to indicate to rubber band the current selection in the current active view (if masses/clusters were selected while in a stereonet/hemisphere)
    // Uses IReadOnlyList for compatibility with observable collections so they can be obtained to the message directly from a cref
    public class RequestSelectionInViewMessage : ValueChangedMessage<IReadOnlyList<object>>
    {
        /// <summary>
        /// Taking IReadOnlyList lets an observable collection be passed directly. No copy is made,
        /// so later changes to that collection show through Value.
        /// </summary>
        public RequestSelectionInViewMessage(IReadOnlyList<object> selectedItems) : base(selectedItems) { }
    }

    // Message to notify that selection of data in stereonet, hemisphere, and table views have changed
    // Uses IReadOnlyList for compatibility with observable collections so they can be obtained to the message directly from a cref
    public class SelectionChangedMessage : ValueChangedMessage<IReadOnlyList<object>>
    {
        /// <summary>
        /// Like the request above, the list is shared, not snapshotted. Receivers that keep it
        /// should copy it first.
        /// </summary>
        public SelectionChangedMessage(IReadOnlyList<object> selectedItems) : base(selectedItems) { }
    }

    // Message to indicate to generate the report
    public class ReportGeneratorMessage
    {
        public ReportGeneratorMessage() { }
    }

    // Message to toggle the state of pole selection mode within stereonet and hemispheres
    public class PoleSelectionModeChangedMessage : ValueChangedMessage<bool>
    {
        public readonly object ContentViewModel;
        /// <summary>
        /// Value is the new active state of pole selection mode, and ContentViewModel is the view
        /// it applies to.
        /// </summary>
        public PoleSelectionModeChangedMessage(bool isActive, object contentViewModel) : base(isActive)
        {
            ContentViewModel = contentViewModel;
        }
    }
}
