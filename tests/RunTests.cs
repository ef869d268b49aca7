/*
 * End-to-end tests that run the example scripts against StandInAdapter. Some run in-process
 * through TestRunner and some start TestExecutor.exe as a separate process. They check results,
 * saved logs and views, and that no StandInAdapter.exe process is left running. Logger and the
 * current directory are static, process-wide state, so Run resets them before each script and
 * points the log at a fresh temporary folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DevExpress.EasyTest.Framework.Utils;
using Xunit;

namespace DevExpress.EasyTest.Framework.Tests {
	public class RunTests {
		/// <summary>
		/// The test assembly's folder, which also holds TestExecutor.exe; the examples are expected
		/// one level up. CodeBase is a URI, so LocalPath turns it into a file path.
		/// </summary>
		static string binFolder = Path.GetDirectoryName(new Uri(typeof(RunTests).Assembly.CodeBase).LocalPath);
		static string examplesFolder = Path.Combine(binFolder, "..", "examples");

		static string CreateFolder() {
			// A random name under the temp path gives each call a new, empty folder.
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			return folder;
		}
		static LogTest Run(string scriptFileName, string folderInLogPath = null) {
			// Resets the current directory so that relative paths used during the run resolve
			// against binFolder.
			Environment.CurrentDirectory = binFolder;
			Logger.LogPath = CreateFolder();
			Logger.LogTests.Tests.Clear();
			// A folder named like the view file, for example Fail.txt, makes File.Create of the
			// view fail, which drives the runner's error path.
			if(folderInLogPath != null)
				Directory.CreateDirectory(Path.Combine(Logger.LogPath, folderInLogPath));
			return new TestRunner().Run(scriptFileName, null);
		}
		static bool IsStandInRunning() {
			// Reads each process command line under /proc, so it works only where /proc exists;
			// entries that raise IOException while being read are skipped.
			foreach(string process in Directory.GetDirectories("/proc"))
				try {
					if(File.ReadAllText(Path.Combine(process, "cmdline")).Contains("StandInAdapter.exe"))
						return true;
				} catch(IOException) { }
			return false;
		}
		static Process Start(string workingFolder, string arguments) {
			// The executor runs as its own process, so its Logger state is separate from this
			// test's.
			ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(binFolder, "TestExecutor.exe"), arguments);
			startInfo.WorkingDirectory = workingFolder;
			startInfo.UseShellExecute = false;
			return Process.Start(startInfo);
		}

		[Fact]
		public void PassingScriptPassesAndClosesTheApplication() {
			LogTest logTest = Run(Path.Combine(examplesFolder, "Pass.ets"));
			Assert.Equal("Passed", logTest.Result);
			// The logged name is the script file name without its extension.
			Assert.Equal("Pass", LogTests.Load(File.ReadAllText(Path.Combine(Logger.LogPath, "TestsLog.xml"))).Tests[0].Name);
			Assert.False(IsStandInRunning());
		}
		[Fact]
		public void FailingCheckWritesErrorAndApplicationView() {
			LogTest logTest = Run(Path.Combine(examplesFolder, "Fail.ets"));
			Assert.Equal("Failed", logTest.Result);
			// Fail.ets is expected to leave Name as Mary and check it against Ann. The error text
			// comes from CheckFieldCommand and the view from StandInAdapter's "Name = Text" lines.
			Assert.Equal("The 'Name' field: expected 'Ann', actual 'Mary'", logTest.Error);
			Assert.Equal("Name = Mary", File.ReadAllText(Path.Combine(Logger.LogPath, logTest.ApplicationView)).Trim());
			Assert.False(IsStandInRunning());
		}
		[Fact]
		public void ViewThatCannotBeWrittenStillClosesAndLogs() {
			// With the view file blocked, ApplicationView must be null, yet the failure is still
			// saved and the application still closed.
			LogTest logTest = Run(Path.Combine(examplesFolder, "Fail.ets"), "Fail.txt");
			Assert.Null(logTest.ApplicationView);
			Assert.Equal("Failed", LogTests.Load(File.ReadAllText(Path.Combine(Logger.LogPath, "TestsLog.xml"))).Tests[0].Result);
			Assert.False(IsStandInRunning());
		}
		[Theory]
		[InlineData("#Application App\n Value = x\n", "A parameter without a command (")]
		[InlineData("#Application App\n*Click Save\n", "Unknown command 'Click' (")]
		public void BadScriptFailsNamingTheLine(string script, string error) {
			string folder = CreateFolder();
			// Only config.xml is copied, because TestRunner reads it from the script's folder.
			File.Copy(Path.Combine(examplesFolder, "config.xml"), Path.Combine(folder, "config.xml"));
			File.WriteAllText(Path.Combine(folder, "Bad.ets"), script);
			LogTest logTest = Run(Path.Combine(folder, "Bad.ets"));
			Assert.Equal("Failed", logTest.Result);
			Assert.StartsWith(error, logTest.Error);
			Assert.EndsWith("Bad.ets, line 2)", logTest.Error);
		}
		[Fact]
		public void ProfileChangesAliasValue() {
			// With profile Other, Pass.ets is expected to fail with actual 'John'. No LogPath is
			// set, so the child process writes TestsLog.xml to its working directory, binFolder.
			Process process = Start(binFolder, "../examples/Pass.ets -p:Other");
			Assert.True(process.WaitForExit(60000));
			Assert.Equal(1, process.ExitCode);
			Assert.Contains("actual 'John'", LogTests.Load(File.ReadAllText(Path.Combine(binFolder, "TestsLog.xml"))).Tests[0].Error);
		}
		[Fact]
		public void ServerGathersClientResults() {
			// Port 0 makes the system pick a free port; the test reads that port and releases it
			// for the server to use.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
			listener.Stop();
			string serverFolder = CreateFolder(), sharedFolder = CreateFolder(), localFolder = Path.Combine(CreateFolder(), "build");
			// A marker file in the shared build folder that is expected to appear in localFolder
			// at the end.
			File.WriteAllText(Path.Combine(sharedFolder, "build.txt"), "build");
			// An existing Fail.txt with other text checks that the view the server stores replaces
			// it.
			File.WriteAllText(Path.Combine(serverFolder, "Fail.txt"), "Name = a longer view of an earlier run");
			// Arguments are the shared, local and tests folders, an empty profile and the port.
			Process server = Start(serverFolder, string.Format("-server \"{0}\" \"{1}\" \"{2}\" \"\" {3}", sharedFolder, localFolder, Path.GetFullPath(examplesFolder), port));
			Process client = Start(binFolder, "-client localhost " + port);
			Assert.True(client.WaitForExit(120000));
			Assert.True(server.WaitForExit(30000));
			LogTests logTests = LogTests.Load(File.ReadAllText(Path.Combine(serverFolder, "TestsLog.xml")));
			// One result each from Fail.ets and Pass.ets in the examples folder is expected in the
			// server's log.
			Assert.Equal(2, logTests.Tests.Count);
			LogTest failed = logTests.Tests.Find(test => test.Name == "Fail");
			Assert.Equal("Failed", failed.Result);
			Assert.Equal("Passed", logTests.Tests.Find(test => test.Name == "Pass").Result);
			Assert.Equal("Name = Mary", File.ReadAllText(Path.Combine(serverFolder, failed.ApplicationView)).Trim());
			Assert.True(File.Exists(Path.Combine(localFolder, "build.txt")));
		}
		[Fact]
		public void ServerTakesALogWithoutTests() {
			string folder = CreateFolder();
			Logger.LogPath = folder;
			Logger.LogTests.Tests.Clear();
			// NotifyAboutTestResult gets an empty Tests document and nulls, and the log saved in
			// folder is expected to hold no tests.
			new TestExecutorServer(folder, folder, folder, null, "emptyLog", 0).NotifyAboutTestResult("<Tests />", null, null);
			Assert.Empty(LogTests.Load(File.ReadAllText(Path.Combine(folder, "TestsLog.xml"))).Tests);
		}
	}
}
