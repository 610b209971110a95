/*
 * Describes folds for serialization: the fold itself with its ID, color and freehand window, plus
 * two visibility records that point to a fold through a ProtoReference instead of embedding it.
 */
using AppAPI;
using DipsAPI.CoreTypes;
using ProtoBuf;
using System.Drawing;

namespace DipsAPI
{
    [ProtoContract()]
    public class FoldWindowEntityVisibility
    {
        [ProtoMember(1)] public bool IsVisible { get; set; }
        [ProtoMember(2)] public ProtoReference<FoldEntityInfo> FoldEntityReference { get; set; }
    }
    /// <summary>
    /// Has its own Color, separate from the Color on the FoldEntityInfo that contains it.
    /// </summary>
    [ProtoContract()]
    public class FoldWindowEntityInfo
    {
        [ProtoMember(1)] public Color Color { get; set; }
        [ProtoMember(2)] public WrappedFreehandWindow WrappedFreehandFoldWindow { get; set; }
    }
    /// <summary>
    /// Unlike FoldWindowEntityVisibility, this record also carries the display toggles for the
    /// fold, placed at tag 2 between the flag and the reference.
    /// </summary>
    [ProtoContract()]
    public class FoldEntityVisibility
    {
        [ProtoMember(1)] public bool IsVisible { get; set; }
        [ProtoMember(2)] public FoldEntityOptions Options { get; set; }
        [ProtoMember(3)] public ProtoReference<FoldEntityInfo> FoldEntityReference { get; set; }
    }
    [ProtoContract()]
    public class FoldEntityInfo
    {
        [ProtoMember(1)] public string ID { get; set; }
        [ProtoMember(2)] public Color Color { get; set; }
        [ProtoMember(3)] public FoldWindowEntityInfo FoldWindowEntityInfo { get; set; }
    }
    [ProtoContract()]
    public class FoldEntityOptions
    {
        [ProtoMember(1)] public bool ShowPlane { get; set; }
        [ProtoMember(2)] public bool ShowMarkerTicks { get; set; }
        [ProtoMember(3)] public bool ShowPole { get; set; }
        [ProtoMember(4)] public bool ShowPoleLabel { get; set; }
        [ProtoMember(5)] public bool ShowPlaneLabel { get; set; }
    }
}
