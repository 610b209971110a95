/*
 * Tree control whose view model can expand or collapse every node by calling back into it.
 */
using DevExpress.Xpf.Grid;
using LORRAVIA.CommonCode;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.CommonCode_WPF.View;

public partial class VisibilityTreeUC : UserControl
{
    public VisibilityTreeUC()
    {
        this.InitializeComponent();

        this.DataContextChanged += VisibilityTreeUC_DataContextChanged;
    }

    private void VisibilityTreeUC_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Callbacks are attached each time the DataContext changes to an IExpandCollapseViewModel.
        if (e.NewValue is IExpandCollapseViewModel viewModel)
        {
            viewModel.ExpandAllCallback += ExpandAllNodes;
            viewModel.CollapseAllCallback += CollapseAllNodes;
        }
    }

    public void ExpandAllNodes()
    {
        // Does nothing when treeList has no View.
        treeList.View?.ExpandAllNodes();
    }

    public void CollapseAllNodes()
    {
        treeList.View?.CollapseAllNodes();
    }
}
