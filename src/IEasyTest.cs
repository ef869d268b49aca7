/*
 * Declares the contract for a platform adapter that drives the tested application. It runs the
 * application, kills it with one of three reason codes, and closes it. It also supplies the
 * application's view as a stream with a file extension. Finally, it creates command adapters that
 * check for and create test controls by control type and name.
 */
namespace DevExpress.EasyTest.Framework {
    using System;
	using System.IO;
	using DevExpress.EasyTest.Framework;

    public enum KillApplicationConext { TestNormalEnded, ErrorInTest, TestAborted }

	public interface IEasyTestCommandAdapter {
		[Obsolete("Use IsControlExist intead.")]
		Object FindControl(string controlType, string name);
		Boolean IsControlExist(string controlType,string name);
		ITestControl CreateTestControl(string controlType, string name);
	}

	public interface IEasyTest:IDisposable {
		void KillApplication(TestApplication testApplication, KillApplicationConext context);
		void RunApplication(TestApplication testApplication);
		Stream ApplicationViewStream();
		String ApplicationViewExtension();
        IEasyTestCommandAdapter CreateCommandAdapter();
		void CloseApplication();
	}
}
