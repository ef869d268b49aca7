/*
 * Abstract base command whose NeedToNormalizeIndex override always returns false.
 */
namespace DevExpress.EasyTest.Framework.Commands {
    abstract public class TestControlCreatorParametrizedCommand : DevExpress.EasyTest.Framework.Command {
        protected override bool NeedToNormalizeIndex() {
            return false;
        }
    }
}
