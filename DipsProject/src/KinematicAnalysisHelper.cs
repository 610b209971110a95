/*
 * Writes kinematic analysis results as CSV text in two layouts: one row per pole, or one row per
 * intersection of a plane pair. Both public Write overloads build their analysis objects from the
 * same settings. Each then writes the settings block through WriteKinematicAnalysisSettings, a
 * header row, and one row for each pole or intersection that falls inside at least one critical
 * zone. Entries outside every critical zone produce no row. Each overload disposes its CsvWriter
 * on return, which also disposes the StreamWriter passed in.
 */
using CsvHelper;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsData;
using DipsData.BearingData;
using DipsData.IntersectionData;
using DipsData.KinematicAnalysis;
using DipsProject.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DipsProject
{
    public static class KinematicAnalysisHelper
    {
        /// <summary>
        /// Writes the results of the kinematic analysis to the given stream, in a CSV format.
        /// </summary>
        public static void Write(KinematicAnalysisSettings settings, IProvideColumnData columnData, IPolesProvider polesProvider, StreamWriter s)
        {
            // fetch the columns that we want to write out to csv.
            List<IColumnVM> columnsToWrite = new List<IColumnVM>
            {
                columnData.GetColumnFromDescriptor(ColumnDataDescriptors.Dip),
                columnData.GetColumnFromDescriptor(ColumnDataDescriptors.DipDirection),
                columnData.GetColumnFromDescriptor(ColumnDataDescriptors.Quantity),
                columnData.GetColumnFromDescriptor(ColumnDataDescriptors.Weight),
                columnData.GetColumnFromDescriptor(ColumnDataDescriptors.Traverse),
                columnData.GetColumnFromDescriptor(ColumnDataDescriptors.Distance),
                columnData.GetColumnFromDescriptor(ColumnDataDescriptors.Set),
                columnData.GetColumnFromDescriptor(ColumnDataDescriptors.X),
                columnData.GetColumnFromDescriptor(ColumnDataDescriptors.Y),
                columnData.GetColumnFromDescriptor(ColumnDataDescriptors.Z),
                columnData.GetColumnFromDescriptor(ColumnDataDescriptors.Persistence),
            };

            // kinematics objects we'll use to test each pole with
            var planarSliding = new PlanarSlidingKinematicAnalysis(settings.SlopeDip.AngleRadians, settings.SlopeDipDirection.AngleRadians, settings.FrictionAngle.AngleRadians, settings.LateralLimits.AngleRadians);
            // Second planar sliding test that uses a fixed 90 degree lateral limit in place of the
            // configured one, and it fills the No Limits column. The 90 degrees is passed in
            // radians to match the other arguments.
            var planarSliding_NoLimits = new PlanarSlidingKinematicAnalysis(settings.SlopeDip.AngleRadians, settings.SlopeDipDirection.AngleRadians, settings.FrictionAngle.AngleRadians, FPAngle.CreateFromDegrees(90).GetValueAsRadians(false));
            var flexuralToppling = new FlexuralTopplingKinematicAnalysis(settings.SlopeDip.AngleRadians, settings.SlopeDipDirection.AngleRadians, settings.FrictionAngle.AngleRadians, settings.LateralLimits.AngleRadians);
            // Each pole is tested only against this object's base sliding and base toppling zones;
            // its direct and oblique toppling zones serve the intersection overload.
            var directTopplingBaseAnalysis = new DirectTopplingKinematicAnalysis<Planar>(settings.SlopeDip.AngleRadians, settings.SlopeDipDirection.AngleRadians, settings.FrictionAngle.AngleRadians, settings.LateralLimits.AngleRadians);

            // write out results
            using var csv = new CsvWriter(s, CultureInfo.InvariantCulture, false);
            WriteKinematicAnalysisSettings(csv, settings);
            // This empty record leaves a blank line between the four settings rows and the results
            // table.
            csv.NextRecord();

            // write heading record
            foreach (var col in columnsToWrite)
            {
                // The eleven data column headings come from each column view model in list order,
                // which is the same order the values are written in each row.
                string header = col.Header;
                csv.WriteField(header);
            }
            // These four headings must stay in the same order as the four result fields written
            // for each row below.
            csv.WriteField("Planar Sliding");
            csv.WriteField("Planar Sliding (No Limits)");
            csv.WriteField("Flexural Toppling");
            csv.WriteField("Direct Toppling (Base Plane)");

            // write out resulting planes that fail
            csv.NextRecord();
            // Every pole from the provider is run through all five critical-zone tests before the
            // code decides whether to write it.
            foreach (var pole in polesProvider.GetAllPoles())
            {
                var slidingFailureResult = planarSliding.PlanarSliding.IsPoleInsideCritical(pole);
                var slidingFailureResult_NoLimits = planarSliding_NoLimits.PlanarSliding.IsPoleInsideCritical(pole);
                var topplingFailureResult = flexuralToppling.FlexuralToppling.IsPoleInsideCritical(pole);
                var baseFailureResultSliding = directTopplingBaseAnalysis.BaseSliding.IsPoleInsideCritical(pole);
                var baseFailureResultToppling = directTopplingBaseAnalysis.BaseToppling.IsPoleInsideCritical(pole);

                // A pole is written only if at least one test places it in a critical zone, so the
                // table lists failing poles only.
                if (slidingFailureResult || slidingFailureResult_NoLimits || topplingFailureResult || baseFailureResultToppling || baseFailureResultSliding)
                {
                    foreach (var col in columnsToWrite)
                    {
                        var colData = col.GetDataFromPole(pole);
                        // Missing column data gives a null string, which is written as an empty
                        // field so the row stays aligned with its headings.
                        string? str = colData?.ToString();
                        csv.WriteField(str);
                    }
                    csv.WriteField(slidingFailureResult ? "Sliding" : string.Empty);
                    csv.WriteField(slidingFailureResult_NoLimits ? "Sliding" : string.Empty);
                    csv.WriteField(topplingFailureResult ? "Toppling" : string.Empty);
                    // Both base tests share one column. Both true gives Sliding+Base, only base
                    // sliding gives Sliding, only base toppling gives Base, and neither gives an
                    // empty field.
                    csv.WriteField((baseFailureResultSliding && baseFailureResultToppling) ? "Sliding+Base" : (baseFailureResultSliding ? "Sliding" : (baseFailureResultToppling ? "Base" : string.Empty)));
                    csv.NextRecord();
                }
            }
        }

        /// <summary>
        /// Outputs kinematic analysis for direct toppling and wedge sliding (specific to 3D intersections)
        /// </summary>
        public static void Write(KinematicAnalysisSettings settings, IEnumerable<Intersection<Planar>> intersections, StreamWriter s)
        {
            // intersection analysis object
            var directTopplingKa = new DirectTopplingKinematicAnalysis<Planar>(settings.SlopeDip.AngleRadians, settings.SlopeDipDirection.AngleRadians, settings.FrictionAngle.AngleRadians, settings.LateralLimits.AngleRadians);
            // Together with direct and oblique toppling from directTopplingKa, these single-joint
            // and both-joint wedge tests make the four tests each intersection faces.
            var wedgeSliding = new WedgeSlidingKinematicAnalysis<Planar>(settings.SlopeDip.AngleRadians, settings.SlopeDipDirection.AngleRadians, settings.FrictionAngle.AngleRadians, settings.LateralLimits.AngleRadians);

            // write out the results
            using var csv = new CsvWriter(s, CultureInfo.InvariantCulture, false);
            WriteKinematicAnalysisSettings(csv, settings);
            // An empty record between the settings rows and the header row, as in the pole
            // overload.
            csv.NextRecord();
            csv.WriteField("Trend (°)");
            csv.WriteField("Plunge (°)");
            csv.WriteField("Quantity (°)");
            csv.WriteField("Quantity W (°)");
            csv.WriteField("Plane 1 Dip (°)");
            csv.WriteField("Plane 1 Dip Direction (°)");
            csv.WriteField("Plane 2 Dip (°)");
            csv.WriteField("Plane 2 Dip Direction (°)");
            csv.WriteField("Direct Toppling");
            csv.WriteField("Wedge Sliding");
            csv.NextRecord();
            // Each intersection is tested four times and written only if any test succeeds.
            foreach (var ip in intersections)
            {
                var directTopplingResult = directTopplingKa.DirectToppling.IsIntersectionInsideCritical(ip);
                var obliqueTopplingResult = directTopplingKa.ObliqueToppling.IsIntersectionInsideCritical(ip);
                var wedgeSlidingBothJointsResult = wedgeSliding.WedgeSlidingBothJoints.IsIntersectionInsideCritical(ip);
                var wedgeSlidingSingleJointResult = wedgeSliding.WedgeSlidingSingleJoint.IsIntersectionInsideCritical(ip);
                if (directTopplingResult || obliqueTopplingResult || wedgeSlidingBothJointsResult || wedgeSlidingSingleJointResult)
                {
                    csv.WriteField(ip.FPTrend.GetValueAsDegrees(false));
                    csv.WriteField(ip.FPPlunge.GetValueAsDegrees(false));
                    // The false and true arguments fill the Quantity and Quantity W columns, in
                    // that order.
                    csv.WriteField(ip.GetQuantity(false));
                    csv.WriteField(ip.GetQuantity(true));
                    // The first plane's pole bearing is converted to dip and dip direction. Item1
                    // goes to the dip column and Item2 to the dip direction column, each rounded
                    // to the degree precision used throughout the export.
                    var orientation1 = SphericalConverter.ConvertFromTrendPlunge(ip.PlanePair.Item1.GetPoleBearing(), eOrientationConvention.DipDipDirectionOrientation);
                    csv.WriteField(Math.Round(orientation1.Item1, FPAngle.NumberOfDegreeDecimalPlaces));
                    csv.WriteField(Math.Round(orientation1.Item2, FPAngle.NumberOfDegreeDecimalPlaces));
                    var orientation2 = SphericalConverter.ConvertFromTrendPlunge(ip.PlanePair.Item2.GetPoleBearing(), eOrientationConvention.DipDipDirectionOrientation);
                    csv.WriteField(Math.Round(orientation2.Item1, FPAngle.NumberOfDegreeDecimalPlaces));
                    csv.WriteField(Math.Round(orientation2.Item2, FPAngle.NumberOfDegreeDecimalPlaces));
                    // Direct toppling wins when both toppling tests pass, so a row shows at most
                    // one toppling label. An intersection caught only by wedge sliding leaves this
                    // field empty.
                    csv.WriteField(directTopplingResult ? "Direct Toppling" : (obliqueTopplingResult ? "Oblique Toppling" : string.Empty));
                    // Same precedence here: sliding on both planes is reported in preference to
                    // sliding on one plane.
                    csv.WriteField(wedgeSlidingBothJointsResult ? "Sliding Both Planes" : (wedgeSlidingSingleJointResult ? "Sliding One Plane" : string.Empty));
                    csv.NextRecord();
                }
            }
        }

        /// <summary>
        /// Writes four rows of two fields each: a label, then the angle in degrees rounded to
        /// FPAngle.NumberOfDegreeDecimalPlaces. Each row ends with NextRecord, so the caller starts
        /// on a fresh line; a slope dip of 60 becomes the row Slope Dip (°),60.
        /// </summary>
        static void WriteKinematicAnalysisSettings(CsvWriter csv, DipsAPI.KinematicAnalysisSettings settings)
        {
            csv.WriteField("Slope Dip (°)");
            csv.WriteField(Math.Round(settings.SlopeDip.Degrees, FPAngle.NumberOfDegreeDecimalPlaces));
            csv.NextRecord();

            csv.WriteField("Slope Dip Direction (°)");
            csv.WriteField(Math.Round(settings.SlopeDipDirection.Degrees, FPAngle.NumberOfDegreeDecimalPlaces));
            csv.NextRecord();

            csv.WriteField("Friction Angle (°)");
            csv.WriteField(Math.Round(settings.FrictionAngle.Degrees, FPAngle.NumberOfDegreeDecimalPlaces));
            csv.NextRecord();

            csv.WriteField("Lateral Limits (°)");
            csv.WriteField(Math.Round(settings.LateralLimits.Degrees, FPAngle.NumberOfDegreeDecimalPlaces));
            csv.NextRecord();
        }
    }
}
