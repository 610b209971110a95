using LORRAVIA.CommonCode;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using DXTree = DevExpress.Xpf.Grid.TreeListView;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;


namespace LORRAVIA.CommonCode_WPF
{
}
