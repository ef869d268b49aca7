/*
 * Command-line entry point. With no arguments it prints usage and returns 1, and -server or
 * -client starts that role and returns 0. Otherwise it runs one script through TestRunner, prints
 * its name, result and error, and returns 0 only for "Passed".
 */
using System;
using DevExpress.EasyTest.Framework;
using DevExpress.EasyTest.Framework.Utils;

namespace DevExpress.EasyTest.TestExecutor {
	class Program {
		static string GetArgument(string[] args, int index) {
			return args.Length > index ? args[index] : null;
		}
		static int Main(string[] args) {
			if(args.Length == 0) {
				Console.WriteLine("Usage: TestExecutor <file.ets> [-p:<profile>]");
				Console.WriteLine("       TestExecutor -server <sharedBuildFolder> <localBuildFolder> <testsFolder> [<profile> [<port>]]");
				Console.WriteLine("       TestExecutor -client <serverName> [<port>]");
				return 1;
			}
			if(args[0] == "-server") {
				new TestExecutorServer(args[1], args[2], args[3], GetArgument(args, 4), GetArgument(args, 5)).Run();
				return 0;
			}
			if(args[0] == "-client") {
				new TestExecutorClient(args[1], true, GetArgument(args, 2)).Run();
				return 0;
			}
			// Only a second argument of the form -p:name selects a profile: "-p:Other" gives
			// "Other", and anything else gives null.
			string profile = GetArgument(args, 1);
			LogTest logTest = new TestRunner().Run(args[0], profile != null && profile.StartsWith("-p:") ? profile.Substring(3) : null);
			Console.WriteLine("{0}: {1} {2}", logTest.Name, logTest.Result, logTest.Error);
			return logTest.Result == "Passed" ? 0 : 1;
		}
	}
}
