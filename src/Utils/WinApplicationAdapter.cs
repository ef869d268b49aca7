/*
 * Starts and stops the application under test, and can be used across remoting because its lease
 * never expires. RunApplication stores the TestApplication and reads its FileName and Arguments
 * values. It starts the shared mainProcess with environment variables merged from the current-user
 * and machine registry keys. KillApplication turns FileName into a process name. It stops a
 * running Windows service of that name, with msiexec mapped to MSIServer, and then closes every
 * process of that name. CloseApplication first asks each process to close its main window and, if
 * the process outlives the wait, kills it.
 */
using System;
using System.Runtime.Remoting;
using DevExpress.EasyTest.Framework.Utils;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;

namespace DevExpress.EasyTest.Framework.Utils {
	using System.Collections.Specialized;
	using System.ServiceProcess;
	public class WinApplicationAdapter:MarshalByRefObject {
        
		/// <summary>
		/// Set only by RunApplication(TestApplication); the string overload leaves it unchanged.
		/// </summary>
		private TestApplication testApplication;

		protected TestApplication TestApplication {
			get {
				return testApplication;
			}
		}
		/// <summary>
		/// A variable that is missing or empty takes the registry value outright. Otherwise
		/// registry parts are appended only when the registry has more ;-separated parts than the
		/// current value. For current A;B and registry A;B;C, 3 &gt; 2 and C is absent, so the
		/// result is A;B;C; a registry value of C alone leaves A;B unchanged. Presence is a
		/// substring test, so C:\x counts as present inside C:\x\y.
		/// </summary>
		private void AddEnvironmentVariables(RegistryKey registryKey) {
			foreach (string key in registryKey.GetValueNames()) {
				string path = mainProcess.StartInfo.EnvironmentVariables[key];
				string newPath = registryKey.GetValue(key).ToString();
				if (path != null && path != string.Empty) {
					string[] paths = path.Split(';');
					string[] newPaths = newPath.Split(';');
					if (newPaths != null && paths != null && newPaths.Length > paths.Length) {
						foreach (string s in newPaths) {
							if (path.IndexOf(s) == -1) {
								path = path + ";" + s;
							}
						}
						mainProcess.StartInfo.EnvironmentVariables[key] = path;
					}
				} else {
					mainProcess.StartInfo.EnvironmentVariables[key] = newPath;
				}
			}
		}
        /// <summary>
        /// Every running service whose name matches exactly is stopped, and the call waits with no
        /// timeout for each to reach Stopped.
        /// </summary>
        private void StopService(string serviceName) {
		    if(serviceName=="msiexec")
		        serviceName = "MSIServer";
		    ServiceController[] services = ServiceController.GetServices();
		    foreach(ServiceController service in services) {
                if (service.ServiceName == serviceName && service.Status == ServiceControllerStatus.Running) {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped);
                }
            }
        }
		/// <summary>
		/// Without a rooted appName the working directory stays whatever mainProcess already had.
		/// </summary>
		protected virtual void InternalRun(string appName, string arguments) {
			mainProcess.StartInfo.FileName = appName;
			mainProcess.StartInfo.Arguments = arguments;
			mainProcess.StartInfo.UseShellExecute = false;
			if (Path.GetPathRoot(appName) != string.Empty) {
				mainProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(appName);
			}
			// These merged variables take effect only because UseShellExecute is false; user
			// values are merged before machine values.
			AddEnvironmentVariables(Registry.CurrentUser.OpenSubKey("Environment"));
			AddEnvironmentVariables(Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment"));
			try {
				mainProcess.Start();
			}
			catch (Exception e) {
				throw new Exception(string.Format("There is an error on running the file \"{0}\", inner exception: \"{1}\"", mainProcess.StartInfo.FileName, e.Message), e);
			}
		}
		static StringCollection windowClassNames = new StringCollection();
		public WinApplicationAdapter() {
		}


		/// <summary>
		/// C:\app\Demo.exe gives Demo, the name Process.GetProcessesByName expects.
		/// </summary>
		protected string GetProcessName(TestApplication testApplication) {
			return Path.GetFileNameWithoutExtension(Path.GetFileName(testApplication.GetParamValue("FileName")));
		}

		/// <summary>
		/// The context argument is not consulted. An empty process name skips both the service stop
		/// and the close.
		/// </summary>
		public virtual void KillApplication(TestApplication testApplication, KillApplicationConext context) {
			
		    string processName = GetProcessName(testApplication);
            if (processName != "") {
                StopService(processName);
                CloseApplication(processName,false);
            }
        }
		public void RunApplication(string appFileName, string arguments) {
			InternalRun(appFileName, arguments);
		}
		public virtual void RunApplication(TestApplication testApplication) {
			this.testApplication = testApplication;
			RunApplication(testApplication.GetParamValue("FileName"), testApplication.FindParamValue("Arguments"));
		}
		public override object InitializeLifetimeService() {
			return null;
		}
		/// <summary>
		/// Shared by InternalRun and AddEnvironmentVariables; the same Process object is reused for
		/// every start.
		/// </summary>
		protected Process mainProcess = new Process();
		public void CloseApplication(string processName, bool force) {
			Process[] processes = Process.GetProcessesByName(processName);
			// A forced close allows only 1 ms, which amounts to one WaitForExit(1) attempt before
			// Kill; a normal close allows 10 seconds.
			int maxWaitingTimeInMilliseconds = force ? 1 : 10000;
			foreach (Process process in processes) {
				DateTime closingTime = DateTime.Now;
				TimeSpan waitTimeout = TimeSpan.Zero;
				bool exited = false;
				IntPtr oldMainWindowHandle = IntPtr.Zero;
				while (waitTimeout.TotalMilliseconds < maxWaitingTimeInMilliseconds) {
					Trace.WriteLine(DateTime.Now.ToString() + "\tCall Process.Refresh() at WinApplicationAdapter.CloseApplication");
					process.Refresh();
					Trace.WriteLine(DateTime.Now.ToString() + "\tCall Process.Refresh() success");
					Trace.WriteLine(DateTime.Now.ToString() + "\tCall Process.MainWindowHandle at WinApplicationAdapter.CloseApplication");
					IntPtr mainWindowHandle = IntPtr.Zero;
					try {
						mainWindowHandle = process.MainWindowHandle;
					}
					catch (InvalidOperationException) {
						//not call process.CloseMainWindow() because process may be closed by user.
					}
					// CloseMainWindow is sent only when a new non-zero handle appears. The same
					// window is asked once, while a replacement window, such as a dialog that
					// appears after closing, gets its own request.
					if (mainWindowHandle != oldMainWindowHandle && mainWindowHandle != IntPtr.Zero) {//IntPtr.Zero is default MainWindowHandle
						oldMainWindowHandle = mainWindowHandle;
						try {
							process.CloseMainWindow();
						}
						catch (Exception e) {
							Logger.AddMessage(
								string.Format("Process.CloseMainWindow return error:\n'{1}'",
									processName,
									e.Message)
							);
						}
					}
					Trace.WriteLine(DateTime.Now.ToString() + "\tCall Process.MainWindowHandle success");
					try {
						// Waits in slices of at most one second capped by the time left; with 10
						// 000 ms allowed and 9 600 ms elapsed, the last slice is 400 ms.
						if (process.WaitForExit((int)Math.Min(1000, maxWaitingTimeInMilliseconds - waitTimeout.TotalMilliseconds))) {
							exited = true;
							break;
						}
					}
					catch (Exception e) {
						Logger.AddMessage(
							string.Format("Process.WaitForExit return error:\n'{1}'",
								processName,
								e.Message)
							);						
					}
					// Elapsed time is measured from when closing this particular process began.
					waitTimeout = DateTime.Now - closingTime;
				}
				// A process still running after the window requests is killed, and up to ten more
				// seconds are then allowed for it to exit.
				if (!exited) {
					if(!force)
						Logger.AddMessage(string.Format("The process '{0}' was not closed in '{1}' millisecond after the Process.CloseMainWindow was invoked, trying to kill this process", processName, maxWaitingTimeInMilliseconds));
					try {
						process.Kill();
					}
					catch (Exception e) {
						Logger.AddMessage(
							string.Format("Process name: '{0}' is not killed.\nReason:\n'{1}'",
								processName,
								e.Message)
						);
					}
					if (!process.WaitForExit(10000))
						Logger.AddMessage(string.Format("Process name: '{0}' doesn't exited in 10 seconds after the Process.Kill was invoked", processName));	
				}
			}
		}
	}
}
