using System;
using System.Collections.Generic;
using System.Linq;
using DipsData.BearingData;

namespace DipsData.FeatureAnalysis
{
    /// <summary>
    /// A window drawn as a polygon of directions on the stereonet, joined by great-circle arcs.
    /// IsWrapped marks the half of a window that continues across the stereonet's edge.
    /// </summary>
    public class FreehandWindow : IPoleWindow
    {
        public FreehandWindow(IList<TrendPlunge> polygon, bool isWrapped)
        {
            Polygon = polygon;
            IsWrapped = isWrapped;
        }

        public IList<TrendPlunge> Polygon { get; }

        public bool IsWrapped { get; }

        /// <summary>
        /// The pole is inside when the polygon winds once around it: the signed angles between
        /// consecutive vertices, seen from the pole, add up to a full turn. Fewer than three
        /// vertices hold nothing. eps is not used.
        /// </summary>
        public bool IsPoleInside<T>(T pole, double eps = 0) where T : Planar
        {
            if (Polygon.Count < 3)
                return false;

            var p = pole.GetPoleVector3D();
            var vertices = Polygon.Select(v => v.GetVector3D()).ToList();
            var winding = 0.0;
            for (int i = 0; i < vertices.Count; ++i)
            {
                // Both vertices are projected onto the plane normal to the pole.
                var a = vertices[i] - vertices[i].Dot(p) * p;
                var b = vertices[(i + 1) % vertices.Count] - vertices[(i + 1) % vertices.Count].Dot(p) * p;
                winding += Math.Atan2(p.Dot(a.Cross(b)), a.Dot(b));
            }
            return Math.Abs(winding) > Math.PI;
        }
    }

    /// <summary>
    /// A freehand window and the half that continues across the stereonet's edge; the second half
    /// counts only while it is marked wrapped.
    /// </summary>
    public class FreehandWindowWrapped : IPoleWindow
    {
        public FreehandWindowWrapped(FreehandWindow primaryWindow, FreehandWindow secondaryWindow)
        {
            PrimaryWindow = primaryWindow;
            SecondaryWindow = secondaryWindow;
        }

        public FreehandWindow PrimaryWindow { get; }

        public FreehandWindow SecondaryWindow { get; }

        public bool IsPoleInside<T>(T pole, double eps = 0) where T : Planar
        {
            return PrimaryWindow.IsPoleInside(pole, eps) || (SecondaryWindow.IsWrapped && SecondaryWindow.IsPoleInside(pole, eps));
        }
    }
}
