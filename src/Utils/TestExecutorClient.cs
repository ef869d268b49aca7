/*
 * Runs tests handed out by a remote server. Run opens a TCP remoting connection to the server and
 * probes it for up to 60 seconds. It then replaces the local build folder with a copy of the
 * shared one when copyBuild is set. After that it loops: it fetches a command line, runs this
 * program's own executable with it as a blocking child process, and reports back. Each report
 * carries the produced TestsLog.xml and the first test's application view file. The loop ends when
 * the server returns a null or empty command line, or when any step throws.
 */
using System;

namespace DevExpress.EasyTest.Framework.Utils {
	using System.Diagnostics;
	using System.IO;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Channels;
	using System.Runtime.Remoting.Channels.Tcp;

	public class TestExecutorClient {
		/// <summary>
		/// Port used in the server URL when the constructor receives null; an empty string is kept
		/// as given.
		/// </summary>
		const string portNumber = "5001";
		IDistributedTestExecution server;
		string customPortNumber;
		string serverName;
		bool copyBuild;
		public TestExecutorClient(string serverName , bool copyBuild, string customPortNumber) {
			this.serverName = serverName;
			this.copyBuild = copyBuild;
			this.customPortNumber = customPortNumber;
		}
		/// <summary>
		/// Blocks until the child exits. The working directory defaults to the current one and
		/// becomes the executable's folder when appName is rooted, e.g. C:\build\app.exe runs in
		/// C:\build. A start failure is rethrown, wrapped with the file name.
		/// </summary>
		private void RunProcess(string appName, string arguments) {
			Console.WriteLine("Start application:" + appName + " arguments:" + arguments);
			Process process = new Process();
			process.StartInfo.FileName = appName;
			process.StartInfo.Arguments = arguments;
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
			if (Path.GetPathRoot(appName) != string.Empty) {
				process.StartInfo.WorkingDirectory = Path.GetDirectoryName(appName);
			}
			try {
				process.Start();
				process.WaitForExit();
				Console.WriteLine("WaitForExit: " + DateTime.Now);
			}
			catch (Exception e) {
				throw new Exception(string.Format("An error occurred while running the \"{0}\" application; inner exception: \"{1}\"", process.StartInfo.FileName, e.Message), e);
			}
		}
		private void CopyDirectory(string src, string dst) {
			// A trailing separator is appended so the plain concatenations below form valid paths,
			// e.g. dst D:\b and file x.dll give D:\b\x.dll.
			if (dst[dst.Length - 1] != Path.DirectorySeparatorChar) {
				dst += Path.DirectorySeparatorChar;
			}
			if (!Directory.Exists(dst)) {
				Directory.CreateDirectory(dst);
			}
			// Walks files and subfolders recursively, overwriting existing files in the
			// destination.
			String[] fileEntries = Directory.GetFileSystemEntries(src);
			foreach (string file in fileEntries) {
				if (Directory.Exists(file)) {
					CopyDirectory(file, dst + Path.GetFileName(file));
				} else {
					File.Copy(file, dst + Path.GetFileName(file), true);
				}
			}
		}
		private void CopyBuild(string sharedTestBuildFolder, string localTestBuildFolder) {
			Console.WriteLine("Starting copy test build from " + sharedTestBuildFolder + " to " + localTestBuildFolder);
			// When copyBuild is false only the log line is written and the existing local build is
			// used as is.
			if (copyBuild) {
				if (Directory.Exists(localTestBuildFolder)) {
					DirectoryInfo localDirectory = new DirectoryInfo(localTestBuildFolder);
					FileInfo[] infos = localDirectory.GetFiles("*.*", SearchOption.AllDirectories);
					// Read-only flags on files and folders are cleared first, because a recursive
					// Directory.Delete fails on read-only entries.
					foreach (FileInfo info in infos)
						info.IsReadOnly = false;
					DirectoryInfo[] directories = localDirectory.GetDirectories("*.*", SearchOption.AllDirectories);
					foreach (DirectoryInfo directory in directories)
						directory.Attributes = FileAttributes.Archive;
					Directory.Delete(localTestBuildFolder, true);
				}
				CopyDirectory(sharedTestBuildFolder, localTestBuildFolder);
			}
		}
		/// <summary>
		/// Only the first logged test's ApplicationView file is sent. fileName and buffer stay null
		/// when the log holds no tests or names no view. A missing TestsLog.xml makes
		/// File.ReadAllText throw.
		/// </summary>
		private void CollectTestResult(string testFolder) {
			string logFileName = Path.Combine(testFolder, "TestsLog.xml");
			string logText = File.ReadAllText(logFileName);
			LogTests logTests = LogTests.Load(logText);
			string fileName = null;
			byte[] buffer = null;		
			if (logTests.Tests.Count > 0) {
				fileName = logTests.Tests[0].ApplicationView;
				if (!String.IsNullOrEmpty(fileName)) {
					using (FileStream fileStream = new FileStream(Path.Combine(testFolder, fileName), FileMode.Open, FileAccess.Read)) {
						buffer = new byte[fileStream.Length];
						fileStream.Read(buffer, 0, buffer.Length);
					}
				}
			}
			server.NotifyAboutTestResult(logText, fileName, buffer);
		}
		public void Run() {
			TcpClientChannel channel = new TcpClientChannel("Client", null);
			ChannelServices.RegisterChannel(channel, false);
			if (customPortNumber == null)
				customPortNumber = TestExecutorClient.portNumber;
			this.server = (IDistributedTestExecution)RemotingServices.Connect(typeof(IDistributedTestExecution), string.Format("tcp://{0}:{1}/server", serverName, customPortNumber));
			DateTime client_try_start_time = DateTime.Now;
			Console.WriteLine("Awaiting server...");
			// Failed probes are retried at once with no delay. After 60 seconds execution
			// continues regardless, so a server that still doesn't answer makes the calls below
			// throw.
			while ((DateTime.Now - client_try_start_time).TotalSeconds < 60) {
				try {
					server.GetSharedTestBuildFolder();
				} catch {
					continue;
				}
				break;
			}
			Console.WriteLine("Successfully connect to " + serverName);
			string sharedTestBuildFolder = server.GetSharedTestBuildFolder();
			string localTestBuildFolder = server.GetLocalTestBuildFolder();
			CopyBuild(sharedTestBuildFolder, localTestBuildFolder);
			string commandLine = server.GetTestCommandLine();
			while (!String.IsNullOrEmpty(commandLine)) {
				try {
					// Takes everything up to and including the last backslash, e.g. C:\tests\a.ets
					// gives C:\tests\. With no backslash the result is empty and the current
					// directory is used instead.
					string workingFolder = commandLine.Substring(0, commandLine.LastIndexOf(@"\") + 1);
					string appName = Environment.GetCommandLineArgs()[0];
					if (!string.IsNullOrEmpty(workingFolder) && Directory.Exists(workingFolder)) {
						// Path.Combine returns the second argument unchanged when that argument is
						// already rooted.
						appName = Path.Combine(workingFolder, Environment.GetCommandLineArgs()[0]);
					} else {
						workingFolder = Environment.CurrentDirectory;
					}
					RunProcess(appName, commandLine);
					CollectTestResult(workingFolder);
					commandLine = server.GetTestCommandLine();
				} catch (Exception e) {
					Console.WriteLine(e.ToString());
					throw;
				}
			}
		}
	}
}
