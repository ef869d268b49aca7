/*
 * Contract for a control whose text can only be read.
 */
using System;

namespace DevExpress.EasyTest.Framework {
    public interface IControlReadOnlyText {
        String Text { get; }
    }
}
