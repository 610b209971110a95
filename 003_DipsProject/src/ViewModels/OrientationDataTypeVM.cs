using DipsAPI;
using System.Collections.Generic;

namespace DipsProject.ViewModels
{
    /// <summary>
    /// Provides an ordered collection of all discontinuity data types for user selection.
    /// </summary>
    public class OrientationDataTypeVM : EnumViewModel<eOrientationDataType, OrientationDataTypeVM>
    {
        /// <summary>
        /// One shared instance per data type, exposed for selection lists.
        /// </summary>
        public static readonly OrientationDataTypeVM SpotMapping;
        public static readonly OrientationDataTypeVM LinearScanline;
        public static readonly OrientationDataTypeVM PlanarMapping;
        public static readonly OrientationDataTypeVM LinearBoreholeOrientedCore;
        public static readonly OrientationDataTypeVM LinearBoreholeTeleviewer;
        public static readonly OrientationDataTypeVM CurvedBoreholeOrientedCore;
        public static readonly OrientationDataTypeVM CurvedBoreholeTeleviewer;
        public static readonly OrientationDataTypeVM Clinorule;

        // The instances, in the order the selection lists show them: which measurements each type
        // records, and the conventions offered for its discontinuities and its traverse.
        static OrientationDataTypeVM()
        {
            eOrientationConvention[] planar = [eOrientationConvention.DipDipDirectionOrientation, eOrientationConvention.StrikeRightDipOrientation,
                eOrientationConvention.StrikeLeftDipOrientation, eOrientationConvention.TrendPlungeOrientation];
            eOrientationConvention[] line = [eOrientationConvention.TrendPlungeOrientation];
            eOrientationConvention[] alphaBeta = [eOrientationConvention.AlphaBetaOrientation];
            eOrientationConvention[] survey = [eOrientationConvention.SurveyDataOrientation];
            var dipDir = eOrientationConvention.DipDipDirectionOrientation;
            var trendPlunge = eOrientationConvention.TrendPlungeOrientation;
            SpotMapping = new(eOrientationDataType.SpotMapping, "Spot Mapping", false, true, true, true, false, false, false, planar, [], dipDir, null);
            LinearScanline = new(eOrientationDataType.LinearScanline, "Linear Scanline", true, false, true, true, true, false, false, planar, line, dipDir, trendPlunge);
            PlanarMapping = new(eOrientationDataType.PlanarMapping, "Planar Mapping", false, true, true, true, true, false, false, planar, planar, dipDir, dipDir);
            LinearBoreholeOrientedCore = new(eOrientationDataType.LinearBoreholeOrientedCore, "Linear Borehole (Oriented Core)", true, false, true, true, true, false, true, alphaBeta, line, eOrientationConvention.AlphaBetaOrientation, trendPlunge);
            LinearBoreholeTeleviewer = new(eOrientationDataType.LinearBoreholeTeleviewer, "Linear Borehole (Televiewer)", true, false, true, true, true, false, true, planar, line, dipDir, trendPlunge);
            CurvedBoreholeOrientedCore = new(eOrientationDataType.CurvedBoreholeOrientedCore, "Curved Borehole (Oriented Core)", true, false, true, true, false, true, true, alphaBeta, survey, eOrientationConvention.AlphaBetaOrientation, eOrientationConvention.SurveyDataOrientation);
            CurvedBoreholeTeleviewer = new(eOrientationDataType.CurvedBoreholeTeleviewer, "Curved Borehole (Televiewer)", true, false, true, true, false, true, true, planar, survey, dipDir, eOrientationConvention.SurveyDataOrientation);
            Clinorule = new(eOrientationDataType.Clinorule, "Clinorule", true, false, true, true, true, false, false, [eOrientationConvention.Orient123Orientation], line, eOrientationConvention.Orient123Orientation, trendPlunge);
        }

        /// <summary>
        /// The flags state which measurements this data type records. The convention lists limit
        /// the choices offered for discontinuities and for traverses.
        /// </summary>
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
            // Each enum value is turned into its OrientationConventionVM through FromEnumValue.
            // The results are copied into arrays, so later changes to the sequences passed in have
            // no effect here.
            this.ConventionsForDiscontinuity = discontinuityConventions.Select(e => EnumViewModel<eOrientationConvention,OrientationConventionVM>.FromEnumValue(e)).ToArray();
            this.ConventionsForTraverse = traverseConventions.Select(e => EnumViewModel<eOrientationConvention, OrientationConventionVM>.FromEnumValue(e)).ToArray();
            // A null default means no preset convention. The code does not check that a default
            // appears in the matching list.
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

        protected override OrientationDataTypeVM convertToSelf()
        {
             return this;
        }

        #endregion
    }
}
