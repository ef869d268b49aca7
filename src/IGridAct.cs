/*
 * Contract for running a named action on a grid cell, addressed by row index and column.
 */
namespace DevExpress.EasyTest.Framework {
    public interface IGridAct {
       void GridAct( string actionName, int rowIndex, IGridColumn column );
    }
}
