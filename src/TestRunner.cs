/*
 * Runs one script. It reads config.xml from the script's folder, applies an optional alias profile
 * and parses the script into commands. It then starts the named application through an adapter
 * loaded from a plug-in assembly, executes the commands in order and records Passed or Failed.
 * Command signatures are known only once registered, which the adapter does when #Application is
 * parsed. If a failure occurs while the application runs, a view of it is saved next to the log
 * and the application is killed; the result then goes to the shared Logger list and is saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace DevExpress.EasyTest.Framework {
	/// <summary>
	/// Deserialized from config.xml, where Applications and Aliases are lists of Application and
	/// Alias elements.
	/// </summary>
	public class Options {
		[XmlArrayItem("Application")]
		public TestApplicationList Applications = new TestApplicationList();
		[XmlArrayItem("Alias")]
		public TestAliasList Aliases = new TestAliasList();
	}
	public class TestRunner : IRegisterCommand {
		Dictionary<string, Type> commandTypes = new Dictionary<string, Type>();
		/// <summary>
		/// A later registration of the same signature replaces the earlier one.
		/// </summary>
		public void RegisterCommand(String signature, Type commandType) {
			commandTypes[signature] = commandType;
		}
		/// <summary>
		/// Creates the first exported non-abstract IEasyTest type, in the order GetExportedTypes
		/// returns them, through its parameterless constructor.
		/// </summary>
		static IEasyTest CreateAdapter(string adapterFileName) {
			foreach(Type type in Assembly.LoadFrom(adapterFileName).GetExportedTypes())
				if(typeof(IEasyTest).IsAssignableFrom(type) && !type.IsAbstract)
					return (IEasyTest)Activator.CreateInstance(type);
			throw new EasyTestException(string.Format("No IEasyTest implementation in '{0}'", adapterFileName));
		}
		Command CreateCommand(string line, PositionInScript position) {
			// The signature is the text after the leading '*' up to the first space or tab:
			// "*Action Save(arg)" gives "Action". The whole line goes to MainParameter.
			string signature = line.Substring(1).Split(' ', '\t')[0];
			if(!commandTypes.ContainsKey(signature))
				throw new ParserException(string.Format("Unknown command '{0}'", signature), position);
			Command command = (Command)Activator.CreateInstance(commandTypes[signature]);
			command.MainParameter = new MainParameter(line, null);
			command.PositionInScript = position;
			return command;
		}
		public LogTest Run(string scriptFileName, string profileName) {
			LogTest logTest = new LogTest();
			logTest.Name = Path.GetFileNameWithoutExtension(scriptFileName);
			IEasyTest adapter = null;
			TestApplication application = null;
			// Non-null only between starting the application and its normal kill, so the catch
			// block saves a view and kills only a running application.
			TestApplication runningApplication = null;
			try {
				Options options;
				using(StreamReader reader = new StreamReader(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(scriptFileName)), "config.xml")))
					options = (Options)new XmlSerializer(typeof(Options)).Deserialize(reader);
				if(profileName != null)
					options.Aliases.SetProfile(profileName);
				CommandCollection commands = new CommandCollection();
				string[] lines = File.ReadAllLines(scriptFileName);
				for(int i = 0; i < lines.Length; i++) {
					string line = lines[i];
					// Aliases are replaced as %Name% text before any other check, so they can
					// supply parts of commands, parameters or the #Application line.
					foreach(TestAlias alias in options.Aliases)
						line = line.Replace("%" + alias.Name + "%", alias.Value);
					// Line numbers are 1-based and count blank and comment lines.
					PositionInScript position = new PositionInScript(scriptFileName, i + 1);
					if(line.Trim().Length == 0 || line.StartsWith(";"))
						continue;
					if(line.StartsWith("#Application")) {
						// An application name that config.xml lacks makes the indexer throw, and
						// the test is reported as failed.
						application = options.Applications[line.Substring("#Application".Length).Trim()];
						adapter = CreateAdapter(application.AdapterFileName);
						// Commands are registered here, so a command line that comes before
						// #Application is unknown unless its signature was registered earlier.
						// Precondition commands get the collection as parsed so far.
						if(adapter is ICommandsRegistrator)
							((ICommandsRegistrator)adapter).RegisterCommands(this);
						if(adapter is IAdditionalPreconditionCommands)
							((IAdditionalPreconditionCommands)adapter).SetPreconditions(commands);
					} else if(line.StartsWith("*")) {
						commands.Add(CreateCommand(line, position));
					} else {
						// Any other non-empty line is a parameter of the latest command: " Value =
						// x" right after #Application throws "A parameter without a command".
						if(commands.Count == 0)
							throw new ParserException("A parameter without a command", position);
						commands[commands.Count - 1].Parameters.Add(new Parameter(line, position));
					}
				}
				if(application == null)
					throw new EasyTestException("The script names no #Application");
				adapter.RunApplication(application);
				runningApplication = application;
				IEasyTestCommandAdapter commandAdapter = adapter.CreateCommandAdapter();
				foreach(Command command in commands)
					command.Execute(commandAdapter);
				// Cleared before the normal kill so that if KillApplication throws, the catch
				// block neither saves a view nor kills the application again.
				runningApplication = null;
				adapter.KillApplication(application, KillApplicationConext.TestNormalEnded);
				logTest.Result = "Passed";
			} catch(Exception e) {
				logTest.Result = "Failed";
				logTest.Error = e.Message;
				// Config and parse errors arrive with no running application, so only Result and
				// Error are set.
				if(runningApplication != null) {
					try {
						// The view is named after the test plus the adapter's extension, for
						// example Fail.txt. If writing it fails, ApplicationView is cleared so the
						// log names no view file.
						logTest.ApplicationView = logTest.Name + "." + adapter.ApplicationViewExtension();
						using(Stream view = adapter.ApplicationViewStream())
						using(FileStream file = File.Create(Path.Combine(Logger.LogPath, logTest.ApplicationView)))
							view.CopyTo(file);
					} catch {
						logTest.ApplicationView = null;
					}
					// The kill comes after the view is taken, so the view shows the application as
					// it was at the failure.
					adapter.KillApplication(runningApplication, KillApplicationConext.ErrorInTest);
				}
			} finally {
				// adapter is null when no adapter was created, for example when parsing failed
				// before #Application.
				if(adapter != null)
					adapter.Dispose();
			}
			// Results pile up in the static Logger list, so several runs in one process all appear
			// in each later Save.
			Logger.LogTests.Tests.Add(logTest);
			Logger.Save();
			return logTest;
		}
	}
}
