/*
 * Contract for clearing, selecting, unselecting and querying the selection of grid rows by index.
 */
namespace DevExpress.EasyTest.Framework {
    public interface IGridRowsSelection {
        void ClearSelection();
        void SelectRow(int rowIndex);
        void UnselectRow(int rowIndex);
        bool IsRowSelected(int rowIndex);
    }
}
