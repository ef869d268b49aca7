/*
 * Remoting contract shared by the test server and its clients. It covers the build folders, the
 * next test command line, and reporting a result log together with an optional view file's bytes.
 */
namespace DevExpress.EasyTest.Framework.Utils {
	using System;
	[Obsolete]
	public enum testTagTypes { OpenModule, Action, Field, Table, Message }

	public interface IDistributedTestExecution {
		string GetSharedTestBuildFolder();
		string GetLocalTestBuildFolder();
		string GetTestCommandLine();
		void NotifyAboutTestResult(string result,string fileName,byte[] buffer);
	}
}
