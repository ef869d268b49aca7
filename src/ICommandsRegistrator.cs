/*
 * Lets an implementer register its commands with an IRegisterCommand registrar.
 */
namespace DevExpress.EasyTest.Framework {
	public interface ICommandsRegistrator {
        void RegisterCommands( IRegisterCommand registrator );
	}
}
