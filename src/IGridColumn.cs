/*
 * Describes a grid column by its caption and whether it is visible.
 */
using System;

namespace DevExpress.EasyTest.Framework {
    public interface IGridColumn {
        String Caption { get; }
        bool Visible { get; }
    }
}
