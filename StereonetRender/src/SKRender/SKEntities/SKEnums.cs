/*
 * Enumerations for drawing layers and text alignment; eDrawingLayer uses explicit consecutive
 * values from BottomMost 0 to TopMost 21, and each drawable entity reports one through
 * DrawingLayer.
 */
namespace StereonetRender.SKRender.SKEntities
{
    public enum eDrawingLayer
    {
        BottomMost = 0,
        Contours = 1,
        OverlayGrid = 2,
        RosetteLeaf = 3,
        RosetteText = 4,
        Poles = 5,
        Intersections = 6,
        KinematicAnalysisOverlay = 7,
        DaylightEnvelope = 8,
        FoldWindows = 9,
        SetCones = 10,
        SetWindows = 11,
        FoldPlanes = 12,
        SetPlanes = 13,
        UserPlanes = 14,
        GlobalPlanes = 15,
        Traverses = 16,
        Cones = 17,
        TrendLines = 18,
        PitchGrids = 19,
        Tools = 20,
        TopMost = 21, 
    }

    /// <summary>
    /// Values are implicit, so Left is 0, Center 1 and Right 2.
    /// </summary>
    public enum eTextAlignment
    {
        Left,
        Center,
        Right

    }
}
