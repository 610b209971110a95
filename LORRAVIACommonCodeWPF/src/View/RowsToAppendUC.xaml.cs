/*
 * Code-behind that only loads this user control's XAML-defined content.
 */
using LORRAVIA.CommonCode;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.CommonCode_WPF.View;

public partial class RowsToAppendUC : UserControl
{
    public RowsToAppendUC()
    {
        this.InitializeComponent();
    }
}
