/*
 * Two grid contracts. One reads the row count, the columns and a cell's text. The other offers
 * BeginEdit and EndEdit calls plus creation of a cell's test control by row and column.
 */
using System;
using System.Collections.Generic;

namespace DevExpress.EasyTest.Framework {
    public interface IGridBase {
        int GetRowCount();
        String GetCellValue(int row, IGridColumn column);
        IEnumerable<IGridColumn> Columns { get; }
    }

    public interface IGridCellControlCreation {
        void BeginEdit(int row);
        ITestControl CreateCellControl(int row, IGridColumn column);
        void EndEdit();
    }
}
