/*
 * Abstract base command that adds nothing to the Command class it extends.
 */
namespace DevExpress.EasyTest.Framework.Commands {
    abstract public class TestControlCreatorCommand : DevExpress.EasyTest.Framework.Command {
    }
}
