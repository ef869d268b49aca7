/*
 * Contract for a control that reports whether it is enabled.
 */
namespace DevExpress.EasyTest.Framework {
	public interface IControlEnabled {
		bool Enabled { get; }
	}
}
