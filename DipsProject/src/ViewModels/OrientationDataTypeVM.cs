/*
 * Defines eight discontinuity data types as static instances. Each one records which measurements
 * it carries and which orientation conventions apply to its discontinuities and its traverses. The
 * static constructor builds them all from shared convention arrays. The instance constructor maps
 * each convention enum to its OrientationConventionVM through FromEnumValue and stores the result
 * as an array. The defaults are nullable, and in the instances shown a null traverse default
 * always comes with an empty traverse list.
 */
using DipsAPI;
using System.Collections.Generic;

namespace DipsProject.ViewModels
{
    /// <summary>
    /// Provides an ordered collection of all discontinuity data types for user selection.
    /// </summary>
    public class OrientationDataTypeVM : EnumViewModel<eOrientationDataType, OrientationDataTypeVM>
    {
        public static readonly OrientationDataTypeVM SpotMapping;
        public static readonly OrientationDataTypeVM LinearScanline;
        public static readonly OrientationDataTypeVM PlanarMapping;
        public static readonly OrientationDataTypeVM LinearBoreholeOrientedCore;
        public static readonly OrientationDataTypeVM LinearBoreholeTeleviewer;
        public static readonly OrientationDataTypeVM CurvedBoreholeOrientedCore;
        public static readonly OrientationDataTypeVM CurvedBoreholeTeleviewer;
        public static readonly OrientationDataTypeVM Clinorule;

        static OrientationDataTypeVM()
        {
            // Discontinuities are read through one of the four pole conventions, except on oriented
            // core, whose rows are alpha and beta. Traverse conventions follow the orientation each
            // type's traverse takes (none for spot mapping and the curved televiewer borehole).
            var poleConventions = new[] { eOrientationConvention.DipDipDirectionOrientation, eOrientationConvention.StrikeRightDipOrientation, eOrientationConvention.StrikeLeftDipOrientation, eOrientationConvention.TrendPlungeOrientation };
            var alphaBeta = new[] { eOrientationConvention.AlphaBetaOrientation };
            var trendPlunge = new[] { eOrientationConvention.TrendPlungeOrientation };
            // An empty array gives an empty ConventionsForTraverse list.
            var none = new eOrientationConvention[0];
            // The seven flags follow the constructor order: distance, XYZ coordinates, quantity,
            // persistence, orientation, survey data, depth. Spot mapping therefore has XYZ,
            // quantity and persistence only, with no traverse conventions.
            SpotMapping = new(eOrientationDataType.SpotMapping, "Spot Mapping", false, true, true, true, false, false, false, poleConventions, none, eOrientationConvention.DipDipDirectionOrientation, null);
            // Distance, quantity, persistence, orientation and depth; traverses are read as trend
            // and plunge only.
            LinearScanline = new(eOrientationDataType.LinearScanline, "Linear Scanline", true, false, true, true, true, false, true, poleConventions, trendPlunge, eOrientationConvention.DipDipDirectionOrientation, eOrientationConvention.TrendPlungeOrientation);
            // XYZ, quantity, persistence and orientation; traverses accept the same four pole
            // conventions as discontinuities.
            PlanarMapping = new(eOrientationDataType.PlanarMapping, "Planar Mapping", false, true, true, true, true, false, false, poleConventions, poleConventions, eOrientationConvention.DipDipDirectionOrientation, eOrientationConvention.DipDipDirectionOrientation);
            // Discontinuities accept only alpha/beta, and the traverse accepts only Orient123;
            // both defaults are those single choices.
            LinearBoreholeOrientedCore = new(eOrientationDataType.LinearBoreholeOrientedCore, "Linear Borehole (Oriented Core)", true, false, true, true, true, false, true, alphaBeta, new[] { eOrientationConvention.Orient123Orientation }, eOrientationConvention.AlphaBetaOrientation, eOrientationConvention.Orient123Orientation);
            // Same flags and conventions as the linear scanline.
            LinearBoreholeTeleviewer = new(eOrientationDataType.LinearBoreholeTeleviewer, "Linear Borehole (Televiewer)", true, false, true, true, true, false, true, poleConventions, trendPlunge, eOrientationConvention.DipDipDirectionOrientation, eOrientationConvention.TrendPlungeOrientation);
            // Survey data replaces depth here, and the traverse uses Orient1SurveyData.
            CurvedBoreholeOrientedCore = new(eOrientationDataType.CurvedBoreholeOrientedCore, "Curved Borehole (Oriented Core)", true, false, true, true, true, true, false, alphaBeta, new[] { eOrientationConvention.Orient1SurveyDataOrientation }, eOrientationConvention.AlphaBetaOrientation, eOrientationConvention.Orient1SurveyDataOrientation);
            // Survey data but no orientation flag and no traverse conventions, so the traverse
            // default is null.
            CurvedBoreholeTeleviewer = new(eOrientationDataType.CurvedBoreholeTeleviewer, "Curved Borehole (Televiewer)", true, false, true, true, false, true, false, poleConventions, none, eOrientationConvention.DipDipDirectionOrientation, null);
            // Like the linear scanline, but without depth.
            Clinorule = new(eOrientationDataType.Clinorule, "Clinorule", true, false, true, true, true, false, false, poleConventions, trendPlunge, eOrientationConvention.DipDipDirectionOrientation, eOrientationConvention.TrendPlungeOrientation);
        }

        protected OrientationDataTypeVM(eOrientationDataType enumValue, string displayName, bool hasDiscontDist, bool hasDiscontXYZ, bool hasDiscontQuantity, 
            bool hasDiscontPersistence, bool hasOrientation, bool hasSurveyData, bool hasDepth, IEnumerable<eOrientationConvention> discontinuityConventions,
            IEnumerable<eOrientationConvention> traverseConventions, eOrientationConvention? defaultDiscontinuityConvention, eOrientationConvention? defaultTraverseConvention) : base (enumValue, displayName)
        {
            this.hasDiscontinuityDistance = hasDiscontDist;
            this.hasDiscontinuityXYZCoordinates = hasDiscontXYZ;
            this.hasDiscontinuityQuantity = hasDiscontQuantity;
            this.hasDiscontinuityPersistence = hasDiscontPersistence;
            this.hasOrientation = hasOrientation;
            this.hasSurveyData = hasSurveyData;
            this.hasDepth = hasDepth;
            // ToArray builds the list once here, so each read returns the same view models.
            this.ConventionsForDiscontinuity = discontinuityConventions.Select(e => EnumViewModel<eOrientationConvention,OrientationConventionVM>.FromEnumValue(e)).ToArray();
            this.ConventionsForTraverse = traverseConventions.Select(e => EnumViewModel<eOrientationConvention, OrientationConventionVM>.FromEnumValue(e)).ToArray();
            // Defaults are not checked against the allowed lists. In every instance above, each
            // non-null default is a member of its list.
            this.DefaultDiscontinuityConvention = defaultDiscontinuityConvention;
            this.DefaultTraverseConvention = defaultTraverseConvention;
        }

        #region Exposed Members

        // Indicates the measurements of the data type.
        public bool hasDiscontinuityDistance { get; }
        public bool hasDiscontinuityXYZCoordinates { get; }
        public bool hasDiscontinuityQuantity { get; }
        public bool hasDiscontinuityPersistence { get; }
        public bool hasOrientation { get; }
        public bool hasSurveyData { get; }
        public bool hasDepth { get; }

        /// <summary>
        /// The valid orientation conventions for discontinuities of the data type.
        /// </summary>
        public IEnumerable<OrientationConventionVM> ConventionsForDiscontinuity { get; }
        /// <summary>
        /// The valid orientation conventions for traverses of the data type.
        /// </summary>
        public IEnumerable<OrientationConventionVM> ConventionsForTraverse { get; }
        /// <summary>
        /// Optional default orientation convention for discontinuities.
        /// </summary>
        public System.Nullable<eOrientationConvention> DefaultDiscontinuityConvention { get; }
        /// <summary>
        /// Optional default orientation convention for traverses.
        /// </summary>
        public System.Nullable<eOrientationConvention> DefaultTraverseConvention { get; }

        #endregion

        #region Implementation

        /// <summary>
        /// Each instance is its own view model, so the conversion returns the same object.
        /// </summary>
        protected override OrientationDataTypeVM convertToSelf()
        {
             return this;
        }

        #endregion
    }
}
