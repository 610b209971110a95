/*
 * Commits imported orientation data sets to the project as one undoable action. Each set first has
 * the pending extra-data values on its discontinuities and survey entries committed against its
 * own extra-column definitions. A deep clone of the set is then wrapped and appended to the
 * project's orientation data set collection. The returned contexts are chained into a single
 * action named "Import CSV Data" and executed.
 */
using AppAPI;
using DipsAPI;
using ProtoBuf;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsProject.ImportCSV
{
    public static class OrientationDataSetPersistenceHelper
    {
        /// <summary>
        /// Persists a list of OrientationDataSets to the project using the standard data application pattern.
        /// For each dataset: finalizes extra data columns, clones it, wraps in ProtoReference, and adds to project.
        /// Uses ActionContext for undo/redo support.
        /// </summary>
        public static void SaveToProject(Project project, List<OrientationDataSet> traverseDataSets)
        {
            var orientationDataSetApplicationContexts = new List<IStateChangingActionContext>();

            foreach (var traverseDataSet in traverseDataSets)
            {
                // Finalizing happens before cloning so the clone carries the committed values;
                // this also changes the caller's data set.
                FinalizeOrientationDataSet(traverseDataSet);

                // The deep clone keeps the appended copy from sharing objects with the caller's
                // list.
                var tcToAppend = ProtoReference<OrientationDataSet>.Create(
                    Serializer.DeepClone(traverseDataSet));
                // Append returns a context rather than changing the project immediately; nothing
                // is applied until Do runs.
                orientationDataSetApplicationContexts.Add(project.entityManager.OrientationDataSets.Append(tcToAppend));
            }

            // An empty input list runs no action and records no undo entry.
            if (orientationDataSetApplicationContexts.Any())
            {
                // The list is reversed before being folded with Append, so the chain starts from
                // the last data set's context.
                orientationDataSetApplicationContexts.Reverse();
                orientationDataSetApplicationContexts
                    .Aggregate((acc, next) => acc.Append(next))
                    .Rename("Import CSV Data")
                    .Do();
            }
        }

        /// <summary>
        /// Finalizes pending extra data (string) into typed extra data (double/string) for all discontinuities and survey data in the OrientationDataSet.
        /// </summary>
        private static void FinalizeOrientationDataSet(OrientationDataSet dataSet)
        {
            ConvertDiscontinuityExtraData(dataSet);
            ConvertSurveyExtraData(dataSet);
        }

        private static void ConvertDiscontinuityExtraData(OrientationDataSet dataSet)
        {
            var columnIndexMap = BuildColumnIndexMap(dataSet.DiscontinuityExtraColumns);

            foreach (var discontinuity in dataSet.DiscontinuityList)
            {
                // Rows without extra data get an empty collection so CommitPendingValues always
                // receives a non-null target.
                discontinuity.ExtraData ??= new();
                CustomRowRawDataImportHelper.CommitPendingValues(discontinuity.ExtraData, columnIndexMap);
            }
        }

        private static void ConvertSurveyExtraData(OrientationDataSet dataSet)
        {
            var columnIndexMap = BuildColumnIndexMap(dataSet.SurveyExtraColumns);

            foreach (var survey in dataSet.SurveyList)
            {
                survey.ExtraData ??= new();
                CustomRowRawDataImportHelper.CommitPendingValues(survey.ExtraData, columnIndexMap);
            }
        }

        private static Dictionary<string, int> BuildColumnIndexMap(CustomColumnCollection collection)
        {
            // Maps each column's data name to its position in CustomColumns using case-sensitive
            // ordinal matching; if two columns share a name, the later index wins.
            var map = new Dictionary<string, int>(StringComparer.Ordinal);
            for (int i = 0; i < collection.CustomColumns.Count; i++)
            {
                var descriptor = collection.CustomColumns[i].Descriptor;
                map[(string)descriptor.DataName] = i;
            }
            return map;
        }
    }
}
