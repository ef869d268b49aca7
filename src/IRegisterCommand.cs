/*
 * Contract for registering a command type under a signature string.
 */
using System;

namespace DevExpress.EasyTest.Framework {
    public interface IRegisterCommand {
        void RegisterCommand(String signature, Type commandType);
    }
}
