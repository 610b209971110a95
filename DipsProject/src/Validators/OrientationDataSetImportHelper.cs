/*
 * Validates a batch of orientation data sets, inserts the valid ones as one named action, then
 * reports the outcome in a dialog. Each set runs through OrientationDataSetValidator. A passing
 * set yields an insert command from the entity manager, while a failing set is kept with its name
 * and result. The commands are chained with Append into one action, renamed to actionName and run
 * once.
 */
using System.Collections.Generic;
using System.Linq;
using AppAPI;
using DipsAPI;
using DipsProject.ViewModels.EntityViewModels;
using FluentValidation.Results;
using LORRAVIA.CommonCode;

namespace DipsProject.Validators {
    public static class OrientationDataSetImportHelper {
        public static void ImportOrientationDataSetsWithValidationErrorMessage(string actionName,
                                                                               IList<OrientationDataSet> orientationDataSets,
                                                                               EntityManager entityManager,
                                                                               IDialogLauncher dialogLauncher) {
            var orientationDataSetStateChangeCommands = new List<IStateChangingActionContext>();
            var validationErrorList = new List<(string name, ValidationResult error)>();
            for (var index = 0; index < orientationDataSets.Count; index++) {
                var ods     = orientationDataSets[index];
                var results = OrientationDataSetValidator.Instance.Validate(ods);
                if (results.IsValid) {
                    // The insert uses the count of valid sets so far, so imported sets stay together
                    // in their original order even when earlier sets are rejected.
                    orientationDataSetStateChangeCommands.Add(entityManager.OrientationDataSets.Insert(ProtoReference<OrientationDataSet>.Create(ods), orientationDataSetStateChangeCommands.Count));
                } else {
                    validationErrorList.Add((ods.Name, results));
                }
            }

            // Aggregate throws on an empty sequence, so when every set was rejected no action is
            // built or run.
            if (orientationDataSetStateChangeCommands.Any()) { 
                orientationDataSetStateChangeCommands.Aggregate((acc, next) => acc.Append(next))
                                                 .Rename(actionName)
                                                 .Do();
            }

            // Only failed results are stored, so this counts the rejected sets; for example 5 sets
            // with 2 rejected read "3 out of 5".
            var numberInvalid = validationErrorList.Count(x => !x.error.IsValid);
            var errorMessage = $"{orientationDataSets.Count - numberInvalid} out of {orientationDataSets.Count} orientation data sets were successfully imported.";
            if (numberInvalid > 0) {
                errorMessage += "\n\n";
                foreach (var (name, error) in validationErrorList) {
                    errorMessage += $"Orientation data set: {name}\n";
                    errorMessage += $"{error}\n";
                }                
            }

            // The box appears on every call, even when all sets imported and the text reports only
            // success.
            dialogLauncher.ShowErrorMessageBox(actionName, errorMessage);
        }
    }
}
