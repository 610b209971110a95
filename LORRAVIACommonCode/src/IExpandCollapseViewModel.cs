/*
 * Settings for the expand-all and collapse-all buttons: whether they are shown, and the callbacks
 * they invoke.
 */
using System;

namespace LORRAVIA.CommonCode
{
    public interface IExpandCollapseViewModel
    {
        bool ShowExpandCollapseButtons { get; set; }

        Action ExpandAllCallback { get; set; }

        Action CollapseAllCallback { get; set; }
    }
}
