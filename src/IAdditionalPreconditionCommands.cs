/*
 * Lets an implementer add commands to a given precondition command collection.
 */
using DevExpress.EasyTest.Framework;

namespace DevExpress.EasyTest.Framework {
    public interface IAdditionalPreconditionCommands {
        void SetPreconditions( CommandCollection preconditionCommands );
    }
}
