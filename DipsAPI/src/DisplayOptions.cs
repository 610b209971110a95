/*
 * Defines the protobuf-net contracts for display settings: per-view option groups for kinematic
 * analysis, rosette plots, 2D and 3D stereonets, rock mass views, entity colors and symbols, all
 * nested under one DisplayOptions root. Each member's wire identity is its ProtoMember tag, not
 * its name. Members can be renamed, but changing or reusing a tag breaks reading of data written
 * earlier.
 */
using ProtoBuf;
using System.Drawing;
using DipsAPI.CoreTypes;

namespace DipsAPI
{

    /// <summary>
    /// ShowCriticalZoneFill sits at tag 11, after the transparency value at tag 10, so the show
    /// flags are not contiguous in tag order; new members must take fresh tags rather than fill in
    /// by grouping.
    /// </summary>
    [ProtoContract()]
    public class KinematicAnalysisDisplayOptions
    {
        [ProtoMember(1)] public bool   ShowConstructionLines;
        [ProtoMember(2)] public bool   ShowCriticalZoneOutline;
        [ProtoMember(3)] public bool   ShowSlopePlaneLine;
        [ProtoMember(4)] public LineFormat ConstructionLine;
        [ProtoMember(5)] public LineFormat SlopePlaneLine;
        [ProtoMember(6)] public LineFormat CriticalZoneLine;
        [ProtoMember(7)] public Color CriticalZonePrimaryColor;
        [ProtoMember(8)] public Color CriticalZoneSecondaryColor;
        [ProtoMember(9)] public Color CriticalZoneTertiaryColor;
        [ProtoMember(10)] public double CriticalZoneTransparencyPercentage;
        [ProtoMember(11)] public bool ShowCriticalZoneFill;
    }

    /// <summary>
    /// Uses init-only properties, so values are fixed once the object is created or deserialized; a
    /// different mode means building a new instance.
    /// </summary>
    [ProtoContract()]
    public class StereonetProjectionMode
    {
        [ProtoMember(1)] public eHemisphereDrawOption HemisphereDrawOption { get; init; }
        [ProtoMember(2)] public eProjectionMethodDrawOption ProjectionMethodDrawOption { get; init; }
    }

    /// <summary>
    /// Shares most member names with RosettePlotDisplayOptions but not their tags
    /// (ShowExteriorTicks is tag 4 here and tag 2 there), so data written for one type cannot be
    /// read as the other.
    /// </summary>
    [ProtoContract()]
    public class Stereonet2DDisplayOptions
    {
        [ProtoMember(1)] public eStereonetTrendLabelMode TrendLabelMode;
        [ProtoMember(2)] public bool ShowCrosshairs;
        [ProtoMember(3)] public bool ShowCenterCross;
        [ProtoMember(4)] public bool ShowExteriorTicks;
        [ProtoMember(5)] public bool ShowPerimeterCircle;
        [ProtoMember(6)] public LineFormat OuterGridLine;
        [ProtoMember(7)] public LineFormat InnerGridLine;
        [ProtoMember(8)] public Color StereonetColor;
        [ProtoMember(9)] public Color BackgroundColor;
        /// <summary>
        /// Spacing is a whole number of degrees; nothing here checks it against zero or negative
        /// values.
        /// </summary>
        [ProtoMember(10)] public int OuterTickSpacingInDegrees;
        [ProtoMember(11)] public TextFormat LabelsFont;
    }

    [ProtoContract()]
    public class Stereonet3DDisplayOptions
    {
        [ProtoMember(1)] public bool ShowAxes;
        [ProtoMember(2)] public bool ShowCenterCross;
        [ProtoMember(3)] public Color BackgroundColor;
        [ProtoMember(4)] public bool ShowDirectionalArrows;
    }

    [ProtoContract()]
    public class RockMassDisplayOptions
    {
        [ProtoMember(1)] public Color BackgroundColor;
        [ProtoMember(2)] public Color TextColor;
        [ProtoMember(3)] public bool ShowAxes;
    }

    [ProtoContract()]
    public class EntityColorOptions
    {
        [ProtoMember(1)] public Color   SetColor;
        [ProtoMember(2)] public Color   UserPlane;
        [ProtoMember(3)] public Color   Variability;
        [ProtoMember(4)] public Color   Confidence;
        [ProtoMember(5)] public Color   Fold;
        [ProtoMember(6)] public Color   GlobalMean;
        [ProtoMember(7)] public Color   GlobalBestFit;
        [ProtoMember(8)] public Color   Cone;
        [ProtoMember(9)] public Color   TrendLine;
        [ProtoMember(10)] public Color  PitchGrid;
        [ProtoMember(11)] public Color  AnnotativeTools;
        [ProtoMember(12)] public Color  MeasurementTools;
    }

    /// <summary>
    /// IsFill and FillColor are stored independently, so a fill color is kept even when filling is
    /// off.
    /// </summary>
    [ProtoContract()]
    public class SymbolDisplaySetting
    {
        [ProtoMember(1)] public eSymbolStyle SymbolStyle;
        [ProtoMember(2)] public Color BorderColor;
        [ProtoMember(3)] public bool IsFill;
        [ProtoMember(4)] public Color FillColor;
        [ProtoMember(5)] public double SymbolScale;
    }

    /// <summary>
    /// AllSymbolScalePercentage is stored apart from the SymbolScale inside each of the eight
    /// per-kind settings below.
    /// </summary>
    [ProtoContract()]
    public class GeneralSymbolDisplayOptions
    {
        [ProtoMember(1)] public double AllSymbolScalePercentage;
        [ProtoMember(2)] public SymbolDisplaySetting PoleVectors;
        [ProtoMember(3)] public SymbolDisplaySetting DipVectors;
        [ProtoMember(4)] public SymbolDisplaySetting CriticalVectors;
        [ProtoMember(5)] public SymbolDisplaySetting IntersectionGrid;
        [ProtoMember(6)] public SymbolDisplaySetting CriticalIntersectionGrid;
        [ProtoMember(7)] public SymbolDisplaySetting IntersectionOther;
        [ProtoMember(8)] public SymbolDisplaySetting CriticalIntersectionOther;
        [ProtoMember(9)] public SymbolDisplaySetting Traverses;
    }

    /// <summary>
    /// Holds the same kinds of values as Stereonet2DDisplayOptions without the crosshair, center
    /// cross and perimeter flags, and adds a FillColor at tag 9.
    /// </summary>
    [ProtoContract()]
    public class RosettePlotDisplayOptions
    {
        [ProtoMember(1)] public eStereonetTrendLabelMode TrendLabelMode;
        [ProtoMember(2)] public bool ShowExteriorTicks;
        [ProtoMember(3)] public LineFormat OuterGridLine;
        [ProtoMember(4)] public LineFormat InnerGridLine;
        [ProtoMember(5)] public Color StereonetColor;
        [ProtoMember(6)] public Color BackgroundColor;
        [ProtoMember(7)] public int OuterTickSpacingInDegrees;
        [ProtoMember(8)] public TextFormat LabelsFont;
        [ProtoMember(9)] public Color FillColor;
    }

    /// <summary>
    /// With protobuf-net, a nested group missing from the serialized data stays null after reading,
    /// so code using this root should expect null members.
    /// </summary>
    [ProtoContract()]
    public class DisplayOptions
    {
        [ProtoMember(1)] public KinematicAnalysisDisplayOptions KinematicAnalysisOptions;
        [ProtoMember(2)] public RosettePlotDisplayOptions RosettePlotOptions;
        [ProtoMember(3)] public EntityColorOptions EntityColorOptions;
        [ProtoMember(4)] public Stereonet2DDisplayOptions Stereonet2DDisplayOptions;
        [ProtoMember(5)] public Stereonet3DDisplayOptions Stereonet3DDisplayOptions;
        [ProtoMember(6)] public GeneralSymbolDisplayOptions GeneralSymbolDisplayOptions;
        [ProtoMember(7)] public RockMassDisplayOptions RockMassDisplayOptions;
    }
}
