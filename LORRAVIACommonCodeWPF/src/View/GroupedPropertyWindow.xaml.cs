/*
 * Code-behind that only loads this user control's XAML-defined content.
 */
using System.Windows.Controls;

namespace LORRAVIA.CommonCode_WPF.View;

public partial class GroupedPropertyWindow : UserControl
{
    public GroupedPropertyWindow()
    {
        this.InitializeComponent();
    }
}
