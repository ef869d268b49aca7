// A stand-in for an application adapter (the real ones can't be had). The exe is both the adapter
// plug-in, whose controls are text fields that it holds itself, and the application under test,
// which only waits until it is closed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using DevExpress.EasyTest.Framework;
using DevExpress.EasyTest.Framework.Commands;
using DevExpress.EasyTest.Framework.Utils;

namespace StandInAdapter {
	public class TextField : ITestControl, IControlText {
		public string Name { get; set; }
		public string Text { get; set; }
		public T GetInterface<T>() {
			return (T)(object)this;
		}
		public T FindInterface<T>() {
			return (T)FindInterface(typeof(T));
		}
		public object FindInterface(Type interfaceType) {
			return interfaceType.IsInstanceOfType(this) ? this : null;
		}
	}
	public class FillFieldCommand : TestControlCreatorCommand {
		public override void Execute(IEasyTestCommandAdapter adapter) {
			adapter.CreateTestControl("Field", MainParameter.Value).GetInterface<IControlText>().Text = Parameters[0].Value;
		}
	}
	public class CheckFieldCommand : TestControlCreatorCommand {
		public override void Execute(IEasyTestCommandAdapter adapter) {
			string name = MainParameter.Value;
			if(!adapter.IsControlExist("Field", name))
				throw new EasyTestException(string.Format("The '{0}' field does not exist", name));
			string actual = adapter.CreateTestControl("Field", name).GetInterface<IControlText>().Text;
			if((actual == Parameters[0].Value) != Parameters[0].IsEqual)
				throw new EasyTestException(string.Format("The '{0}' field: expected {1}'{2}', actual '{3}'",
					name, Parameters[0].IsEqual ? "" : "not ", Parameters[0].Value, actual));
		}
	}
	public class StandInAdapter : WinApplicationAdapter, IEasyTest, ICommandsRegistrator, IEasyTestCommandAdapter {
		Dictionary<string, TextField> fields = new Dictionary<string, TextField>();
		public void RegisterCommands(IRegisterCommand registrator) {
			registrator.RegisterCommand("FillField", typeof(FillFieldCommand));
			registrator.RegisterCommand("CheckField", typeof(CheckFieldCommand));
		}
		public override void KillApplication(TestApplication testApplication, KillApplicationConext context) {
			CloseApplication();
		}
		public void CloseApplication() {
			CloseApplication(GetProcessName(TestApplication), false);
			// Mono names a managed process after mono itself, so the name finds nothing there: end the one started.
			if(!mainProcess.HasExited) {
				mainProcess.Kill();
				mainProcess.WaitForExit();
			}
		}
		public IEasyTestCommandAdapter CreateCommandAdapter() {
			return this;
		}
		public Stream ApplicationViewStream() {
			StringBuilder view = new StringBuilder();
			foreach(TextField field in fields.Values)
				view.AppendLine(field.Name + " = " + field.Text);
			return new MemoryStream(Encoding.UTF8.GetBytes(view.ToString()));
		}
		public string ApplicationViewExtension() {
			return "txt";
		}
		public object FindControl(string controlType, string name) {
			return IsControlExist(controlType, name) ? fields[name] : null;
		}
		public bool IsControlExist(string controlType, string name) {
			return fields.ContainsKey(name);
		}
		public ITestControl CreateTestControl(string controlType, string name) {
			if(!fields.ContainsKey(name))
				fields[name] = new TextField { Name = name };
			return fields[name];
		}
		public void Dispose() {
		}
		static void Main() {
			Thread.Sleep(TimeSpan.FromMinutes(3));
		}
	}
}
