/*
 * Contract for a control that performs an action given one string value.
 */
using System;

namespace DevExpress.EasyTest.Framework {
    public interface IControlAct {
        void Act( String value );
    }
}
