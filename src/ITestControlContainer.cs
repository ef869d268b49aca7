/*
 * Contract for an object that holds a settable test control reference.
 */
namespace DevExpress.EasyTest.Framework {
    public interface ITestControlContainer {
        ITestControl TestControl { get; set; }
    }
}
