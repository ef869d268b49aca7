/*
 * Contract for running a named action with an array of parameter values.
 */
using System;

namespace DevExpress.EasyTest.Framework {
    public interface IControlExtendableAct {
        void ActEx(String actionName, String[] parameterValues );
    }
}
