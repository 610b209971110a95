/*
 * View model for a fixed-size dialog that reports how many traverses, survey data points and
 * discontinuities were imported. It also offers a template name prefilled with a default that does
 * not clash with existing template names.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using LORRAVIA.CommonCode;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DipsProject.ImportCSV
{
    public partial class ImportSummaryDialogVM : DialogViewModelBase, IResizableDialogViewModel
    {
        [ObservableProperty]
        private bool _isSavingTemplate;

        [ObservableProperty]
        private string _newTemplateName;

        public override string DefaultTitle => "Import Summary";
        public bool isResizable => false;
        public double DialogWidth => 500.0;
        public double DialogHeight => 360.0;
        public IEnumerable<string> ExistingTemplateNames { get; }

        public ObservableCollection<ImportSummaryItem> ImportSummaryItems { get; }

        public ImportSummaryDialogVM(int numTraverses, int numSurveyData, int numDiscontinuities, IEnumerable<string> existingTemplateNames)
        {
            // A null name list is treated as empty. ToList takes a snapshot, so the caller's
            // sequence is enumerated only once here.
            ExistingTemplateNames = existingTemplateNames?.ToList() ?? new List<string>();
            ImportSummaryItems = new ObservableCollection<ImportSummaryItem>
            {
                new ImportSummaryItem("Traverses", numTraverses),
                new ImportSummaryItem("Survey Data Points", numSurveyData),
                new ImportSummaryItem("Discontinuities", numDiscontinuities)
            };

            // The default name is checked against ExistingTemplateNames, so that property must be
            // assigned first.
            NewTemplateName = NameGenerationHelper.GetNextUniqueDefaultName("New Template", ExistingTemplateNames);
        }
    }

    public class ImportSummaryItem
    {
        public string ItemType { get; }
        public int Count { get; }

        public ImportSummaryItem(string itemType, int count)
        {
            ItemType = itemType;
            Count = count;
        }
    }
}
