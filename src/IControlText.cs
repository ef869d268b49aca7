/*
 * Extends the read-only text contract with a setter by redeclaring Text.
 */
using System;

namespace DevExpress.EasyTest.Framework {
    public interface IControlText : IControlReadOnlyText {
        new String Text { get; set; }
    }
}
