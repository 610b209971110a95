using DipsAPI;
using DipsAPI.DipsModel;
using System.Collections.Generic;
using System.Linq;

namespace DipsProject
{
    public static class DFNRealizationTemplateOps
    {
        /// <summary>
        /// Resets generated values before counting existing intersections, so each realization
        /// starts from zeroed Gen_ fields on the same template instance.
        /// </summary>
        public static DfnRealizationBuildingHandle Realize(DFNRealizationTemplate template)
        {
            ResetRealizationValues(template);
            CompleteExtraneousData(template);
            return new DfnRealizationBuildingHandle(template);
        }

        private static void CompleteExtraneousData(DFNRealizationTemplate template)
        {
            // Complete extraneous data
            foreach (DFNSetRealizationTemplate setTemplate in template.Sets)
            {
                BeacherOptionsDataSource dataSource = setTemplate.BaecherOptions.DataSource;
                // The total is rebuilt from the intervals below, so it must start at zero on every
                // call.
                dataSource.TotalExistingIntersectionCount = 0;

                foreach (DFNBorehole borehole in dataSource.Boreholes)
                {
                    // Get rid of duplicate fractures
                    borehole.DeduplicateFracturesByDistanceAlongPolyline();
                    List<DFNBoreholeInterval> boreholeIntervals = borehole.Intervals;
                    for (int j = 0; j < boreholeIntervals.Count; j++)
                    {
                        DFNBoreholeInterval interval = boreholeIntervals[j];
                        // Only the last interval counts a fracture lying exactly on its end depth,
                        // so a fracture on a shared boundary is counted once, in the later
                        // interval.
                        bool endInclusive = j == boreholeIntervals.Count - 1;
                        // Set the polyline section for the interval based on the borehole's depth range
                        interval.PolylineSection = borehole.GetPolylineSection(interval.DepthStart, interval.DepthEnd);

                        interval.ExistingIntersectionCount = borehole.GetNumberOfFractures(interval.DepthStart, interval.DepthEnd, endInclusive);
                        dataSource.TotalExistingIntersectionCount += interval.ExistingIntersectionCount;
                    }
                }
            }
        }

        public static void ResetRealizationValues(DFNRealizationTemplate template)
        {
            foreach (DFNSetRealizationTemplate setTemplate in template.Sets)
            {
                // Reset realization
                setTemplate.BaecherOptions.FractureIntensity.Gen_TotalFractureArea = 0.0;
                setTemplate.BaecherOptions.FractureIntensity.Gen_RealizedFractureCount = 0;
                setTemplate.BaecherOptions.DataSource.Gen_TotalRealizationIntersectionCount = 0;

                // Fresh instances rather than clearing, so a clone that shares the old model and
                // fracture list is left untouched.
                setTemplate.Gen_Model = new TriangleSoup();
                setTemplate.Gen_Fractures = new List<DfnFractureParams>();

                foreach (DFNBorehole borehole in setTemplate.BaecherOptions.DataSource.Boreholes)
                {
                    foreach (DFNBoreholeInterval interval in borehole.Intervals)
                    {
                        interval.Gen_RealizationIntersectionCount = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Like deep clone, but skips the Gen_Model and Gen_Fractures fields, which are often very large and
        /// unnecessary to clone, assign to the cloned template after cloning.
        /// Horrifically inefficient implementation which mutates the original template temporarily to avoid cloning
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static DFNRealizationTemplate DeepClonePreservingBigData(DFNRealizationTemplate source)
        {
            // Nulls each set's Gen_Model and Gen_Fractures on the source so protobuf skips them,
            // then puts them back in the finally block even if cloning throws. The clone receives
            // the same references, so both templates share those objects afterwards.
            DFNModelProtobuf.EnsureRegisteredForCloning();

            // Store big data

            int length = source.Sets.Count;
            TriangleSoup[] modelStore = new TriangleSoup[length];
            List<DfnFractureParams>[] fractureStore = new List<DfnFractureParams>[length];

            DFNRealizationTemplate output;

            try
            {
                for (int i = 0; i < length; i++)
                {
                    modelStore[i] = source.Sets[i].Gen_Model;
                    fractureStore[i] = source.Sets[i].Gen_Fractures;

                    // Set to null for cloning
                    source.Sets[i].Gen_Model = null;
                    source.Sets[i].Gen_Fractures = null;
                }

                output = ProtoBuf.Serializer.DeepClone(source);
            }
            finally
            {
                // Restore big data
                for (int i = 0; i < length; i++)
                {
                    source.Sets[i].Gen_Model = modelStore[i];
                    source.Sets[i].Gen_Fractures = fractureStore[i];
                }
            }

            // Restore big data on cloned object
            for (int i = 0; i < length; i++)
            {
                // Reassigns the stored references instead of copying them; mutating these on the
                // clone also changes the source.
                output.Sets[i].Gen_Model = modelStore[i];
                output.Sets[i].Gen_Fractures = fractureStore[i];
            }

            return output;
        }

        public static DFNRealizationTemplate DeepCloneFull(DFNRealizationTemplate source)
        {
            DFNModelProtobuf.EnsureRegisteredForCloning();
            return ProtoBuf.Serializer.DeepClone(source);
        }


        



        /// <summary>
        /// Total realized fracture count summed across all sets.
        /// </summary>
        public static int P30(DFNRealizationTemplate dfn)
        {
            return dfn.Sets.Select(s => s.BaecherOptions.FractureIntensity.Gen_RealizedFractureCount).Sum();
        }
        public static double P32(DFNRealizationTemplate dfn)
        {
            // The DFN's own P32: its sets' fracture areas added over the region's volume. Example: two
            // sets with areas 50 and 30 in a region of volume 100 give (50 + 30) / 100 = 0.8. With no
            // sets it gives 0.
            return dfn.Sets.Sum(s => s.BaecherOptions.FractureIntensity.Gen_TotalFractureArea) / dfn.Region.Volume();
        }
    }
}
