using System;
using System.Collections.Generic;
using System.Drawing;
using DipsAPI;
using DipsProject.ViewModels.EntityViewModels;
using LDViewport;

namespace DipsProject.ViewModels
{
    /// <summary>
    /// The rock-mass scene as the view draws it on each render: the pole planes and the fracture
    /// models of the realized DFNs.
    /// </summary>
    public partial class RockMassUCViewModel
    {
        /// <summary>
        /// A plane for each pole the view shows (GetRockMassPolePlanesForDisplay): at the pole's
        /// location, a square as wide as its persistence whose normal is the pole, in the pole
        /// planes' colour and transparency. None while the pole planes are hidden.
        /// </summary>
        public List<PolePlane> GetPolePlanes()
        {
            var planes = new List<PolePlane>();
            if (!PolePlanesEntity.IsVisible)
                return planes;
            var color = Color.FromArgb(Opacity(PolePlanesEntity.Transparency), PolePlanesEntity.Color);
            foreach (var planar in GetRockMassPolePlanesForDisplay() ?? [])
            {
                var pole = planar.PlanarInfo;
                var at = pole.Location.Value;
                var normal = pole.GetPoleVector3D();
                planes.Add(new PolePlane
                {
                    Location = new Vector3((float)at.X, (float)at.Y, (float)at.Z),
                    Rotation = Quaternion.FromToRotation(Vector3.Up, new Vector3((float)normal.X, (float)normal.Y, (float)normal.Z)),
                    Persistence = (float)pole.Persistence.Value,
                    Color = color
                });
            }
            return planes;
        }

        /// <summary>
        /// The fracture model of each shown set of each shown DFN, in the set's colour and
        /// transparency.
        /// </summary>
        public IEnumerable<(TriangleSoup Model, Color Color)> GetDfnModels()
        {
            if (!DfnRootGroupEntity.IsVisible)
                yield break;
            foreach (DFNRealizationTemplateEntity dfn in DfnRootGroupEntity.ChildEntities)
            {
                if (!dfn.IsVisible)
                    continue;
                foreach (var set in dfn.ChildEntities)
                {
                    if (set.IsVisible && GetDfnSetTemplate(dfn, set)?.Gen_Model is { } model)
                        yield return (model, Color.FromArgb(Opacity(set.Transparency), set.Color));
                }
            }
        }

        /// <summary>
        /// Draws the scene within the drawer's 3D pass: each pole plane, and each DFN model through
        /// drawModel (the viewport's, which uploads the model and draws it lit).
        /// </summary>
        public void DrawScene(Drawer drawer, Action<TriangleSoup, Color> drawModel)
        {
            foreach (var plane in GetPolePlanes())
                drawer.DrawPlane(plane.Location, plane.Rotation, new Vector2(plane.Persistence, plane.Persistence), plane.Color);
            foreach (var (model, color) in GetDfnModels())
                drawModel(model, color);
        }

        /// <summary>Alpha of a transparency in percent: 0 % is opaque, 100 % invisible.</summary>
        private static int Opacity(int transparencyPercent) => 255 * (100 - transparencyPercent) / 100;
    }
}
