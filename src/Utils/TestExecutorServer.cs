/*
 * Serves tests to remote TestExecutorClient instances and gathers their results. A constructor
 * publishes the instance through a TCP remoting channel. Run must then build the queue of .ets
 * files before any client asks for work, since GetTestCommandLine locks on that list. Clients
 * dequeue command lines one at a time. Each NotifyAboutTestResult call saves the view file,
 * appends the tests to Logger, updates per-result tallies and decrements the pending counter. Run
 * polls every five seconds until the queue is empty and the counter reaches zero, then saves the
 * log.
 */
using System;
using System.Collections.Generic;

namespace DevExpress.EasyTest.Framework.Utils {
	using System.IO;
	using System.Threading;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Channels;
	using System.Runtime.Remoting.Channels.Tcp;
	using DevExpress.EasyTest.Framework;

	public class TestExecutorServer : MarshalByRefObject, IDistributedTestExecution {
		public const int TimeOut = 15;
		const int portNumber = 5001;
		string sharedFolder;
		string serverBuildFolder;
		string testsFolder;
		private string profileName;
		List<string> testsList;
		/// <summary>
		/// Tally of tests per result string, accumulated across all notifications.
		/// </summary>
		Dictionary<string, int> results = new Dictionary<string, int>();
		int allTestsCount;
		/// <summary>
		/// Starts at the number of queued tests and drops by one per notification, however many
		/// tests that notification's log holds.
		/// </summary>
		protected int testResultCount;
		/// <summary>
		/// Passing "0" makes the delegated constructor fall back to port 5001.
		/// </summary>
		public TestExecutorServer(string sharedFolder, string serverBuildFolder, string testsFolder, string profileName)
			: this(sharedFolder, serverBuildFolder, testsFolder, profileName, "0") {
		}
		public TestExecutorServer(string sharedFolder, string serverBuildFolder, string testsFolder, string profileName, string customPortNumber) {
			this.sharedFolder = sharedFolder;
			this.serverBuildFolder = serverBuildFolder;
			this.testsFolder = testsFolder;
			this.profileName = profileName;
			int port = 0;
			// A failed parse leaves port at 0, so "abc" and "0" both become 5001, while "6000"
			// gives 6000.
			int.TryParse(customPortNumber, out port);
			if (port == 0) {
				port = portNumber;
			}
			// If a channel named "server" already exists in the process, this instance is neither
			// registered nor marshaled.
			if (ChannelServices.GetChannel("server") == null) {
				TcpServerChannel channel = new TcpServerChannel("server", port);
				ChannelServices.RegisterChannel(channel, false);
				RemotingServices.Marshal(this, "server");
			}

		}

		/// <summary>
		/// The channel name doubles as the object URI that clients must use.
		/// </summary>
		public TestExecutorServer(string sharedFolder, string serverBuildFolder, string testsFolder, string profileName, string tcpChannelName, int port) {
			this.sharedFolder = sharedFolder;
			this.serverBuildFolder = serverBuildFolder;
			this.testsFolder = testsFolder;
			this.profileName = profileName;
			if (ChannelServices.GetChannel(tcpChannelName) == null) {
				TcpServerChannel channel = new TcpServerChannel(tcpChannelName, port);
				ChannelServices.RegisterChannel(channel, false);
				RemotingServices.Marshal(this, tcpChannelName);
			}
		}
		public string GetSharedTestBuildFolder() {
			return sharedFolder;
		}
		public string GetLocalTestBuildFolder() {
			return serverBuildFolder;
		}
		/// <summary>
		/// Entries are handed out first in, first out. With profile P1, C:\t\a.ets becomes
		/// C:\t\a.ets -p:P1. A null return tells the client loop to stop.
		/// </summary>
		public string GetTestCommandLine() {
			lock (testsList) {
				string commandLine = null;
				if (testsList.Count > 0) {
					commandLine = testsList[0];
					testsList.RemoveAt(0);
					if (!string.IsNullOrEmpty(profileName)) {
						commandLine = commandLine + " -p:" + profileName;
					}
					Console.WriteLine("The test: " + commandLine + " is started.");
					Console.WriteLine("Remains " + testsList.Count + " tests from " + allTestsCount	+ ".");
				}
				return commandLine;
			}
		}
		public virtual void NotifyAboutTestResult(string result,string fileName,byte[] buffer) {
			// Locking serializes reports from concurrent clients that share results and Logger.
			lock (this) {
				if (!String.IsNullOrEmpty(fileName)) {
					// Only the file-name part is kept, and the file is written into
					// Logger.LogPath, overwriting any file of the same name. A non-empty fileName
					// needs a non-null buffer.
					using (FileStream fileStream = new FileStream(Path.Combine(Logger.LogPath, Path.GetFileName(fileName)), FileMode.Create, FileAccess.ReadWrite)) {
						fileStream.Write(buffer, 0, buffer.Length);
					}
				}
				LogTests logTests = LogTests.Load(result);
				foreach (LogTest logTest in logTests.Tests) {
					int resultCount = 0;
					results.TryGetValue(logTest.Result, out resultCount);
					Console.WriteLine(logTest.Name + " result: " + logTest.Result);
					results[logTest.Result] = resultCount + 1;				
					Logger.LogTests.Tests.Add(logTest);					
				}
				// The log is saved after every report, so results already received persist before
				// Run finishes.
				Logger.Save();
				string resultStr = "";
				foreach (KeyValuePair<string, int> pair in results) {
					resultStr += pair.Key + ": " + pair.Value.ToString() + ", ";
				}
				// Removes the trailing ", " so that tallies Passed 3 and Failed 1 print as
				// "Passed: 3, Failed: 1". Math.Max keeps an empty string intact.
				resultStr = resultStr.Substring(0, Math.Max(resultStr.Length - 2, 0));
				Console.WriteLine(resultStr);
				testResultCount--;
			}
		}
		/// <summary>
		/// A null lease keeps the remoted object alive for the whole run instead of letting
		/// remoting expire it.
		/// </summary>
		public override object InitializeLifetimeService() {
			return null;
		}
		public void Run() {
			// Only .ets entries directly in testsFolder are queued; subfolders are not searched.
			testsList = new List<string>(Directory.GetFileSystemEntries(testsFolder, "*.ets"));
			testResultCount = testsList.Count;
			allTestsCount = testsList.Count;
			Console.WriteLine("Run at: " + DateTime.Now);
			Console.WriteLine(string.Format("Shared folder:{0} Build Folder:{1} TestsFolder: {2}", sharedFolder, serverBuildFolder, testsFolder));
			Console.WriteLine("Tests count:" + testsList.Count);
			// Run returns only after every dispensed test has reported, so a report that never
			// arrives keeps it waiting.
			while (testsList.Count != 0 || testResultCount != 0) {
				Thread.Sleep(5000);
			}
			testsList.Clear();
			Console.WriteLine("Save Test Log " + Logger.LogTests.Tests.Count);
			Logger.Save();
		}
	}
}
