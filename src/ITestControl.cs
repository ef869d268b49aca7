/*
 * A named test control that exposes its capabilities as interfaces looked up by type.
 */
using System;

namespace DevExpress.EasyTest.Framework {
    public interface ITestControl {
        T GetInterface<T>();
        T FindInterface<T>();
		Object FindInterface( Type interfaceType );
        String Name { get; set; }
    }
}
