// The stand-in controller is one per process, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Dcl.Tests
{
	using System;
	using System.Collections;
	using System.Globalization;
	using System.Threading;
	using System.Windows.Forms;
	using Xunit;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.Dcl.Internal;
	using DRAVEVIO.Robotics.Dcl.Rapid;

	/// <summary>
	/// Each test gets a fresh Tpx whose handler records every args it receives in _received;
	/// settings are written, and answers read back, through Controller and CmdServer.
	/// </summary>
	public class TpxTests : IDisposable
	{
		private const string Module = "RAPID/T_ROB1/MainModule";

		public TpxTests()
		{
			// Each test has a controller URL of its own, so it sees no item of another test.
			DclBase.ControllerUrl = "/" + Guid.NewGuid().ToString("N");
			// Adding the handler raises TpxEventArgs.Empty once, so _received[0] is always that
			// marker and the tests count from one.
			_tpx = new Tpx();
			_tpx.TpxEvent += new Tpx.TpxEventHandler(OnTpx);
		}

		public void Dispose()
		{
			_tpx.Dispose();
		}

		private void OnTpx(object sender, Tpx.TpxEventArgs args)
		{
			_received.Add(args);
		}

		// Sends a message as a running RAPID program does and gives the args the handler got last.
		private Tpx.TpxEventArgs Send(string message)
		{
			// Delivery is synchronous, so the args for this message are already appended when
			// Write returns; a message that raises nothing leaves the previous entry as the
			// result.
			Controller.Write(DclBase.ControllerUrl + "/DHROOT/TPInstruction", "Value", message);
			return (Tpx.TpxEventArgs)_received[_received.Count - 1];
		}

		// Writes a setting of the instruction at the module, as the controller does.
		private static void Setting(string module, string name, string value)
		{
			// The module has no slashes of its own; for Module this gives
			// url/RAPID/T_ROB1/MainModule/TPFK1, where the TPReadFK test shows the library reading
			// its settings.
			Controller.Write(DclBase.ControllerUrl + "/" + module + "/" + name, "Value", value);
		}

		// Reads back what the library answered to the instruction at the module.
		private static string Answer(string module, string name)
		{
			string value;
			// Answers are stored under the item name ValueTPx; Get throws GeneralException when
			// nothing was written there.
			CmdServer.CreateCmdServer().Get(DclBase.ControllerUrl + "/" + module + "/" + name, "ValueTPx", null, out value);
			return value;
		}

		/// <summary>
		/// Tells whether the library wrote that answer at all, relying on the missing-item
		/// exception of Get.
		/// </summary>
		private static bool Answered(string module, string name)
		{
			try
			{
				Answer(module, name);
				return true;
			}
			catch(GeneralException)
			{
				return false;
			}
		}

		[Fact]
		public void Receiving()
		{
			Assert.Same(Tpx.TpxEventArgs.Empty, _received[0]);

			// Fields are instruction, name, module path, optional execution level and quoted text;
			// Path is the module path with the URL prefix and a trailing slash, and TaskName is
			// its second segment.
			Tpx.TpxEventArgs args = Send("TPWrite,Hi,RAPID/T_ROB1/MainModule,TRAP,\"Hello\"");
			Assert.Equal(2, _received.Count);
			Assert.Equal(Tpx.TPWrite, args.InstructionName);
			Assert.Equal("Hello", args.Text);
			Assert.Equal(DclBase.ControllerUrl + "/RAPID/T_ROB1/MainModule/", args.Path);
			Assert.Equal("T_ROB1", args.TaskName);
			Assert.Equal(Tpx.ExecutionLevel.Trap, args.ExecutionLevel);

			// A new delegate for the same method removes the earlier one, so the next message
			// reaches nothing.
			_tpx.TpxEvent -= new Tpx.TpxEventHandler(OnTpx);
			Send("TPWrite,Hi,RAPID/T_ROB1/MainModule,\"Hello\"");
			Assert.Equal(2, _received.Count);

			// Adding again raises Empty and makes the count 3; after Dispose the next message adds
			// nothing, so the count stays 3.
			_tpx.TpxEvent += new Tpx.TpxEventHandler(OnTpx);
			_tpx.Dispose();
			Send("TPWrite,Hi,RAPID/T_ROB1/MainModule,\"Hello\"");
			Assert.Equal(3, _received.Count);
		}

		[Fact]
		public void Parsing()
		{
			// Without a level field the level is Normal; upper-case TRAP and lower-case user both
			// map.
			Assert.Equal(Tpx.ExecutionLevel.Normal, Send("TPWrite,Hi,RAPID/T_ROB1/MainModule,\"Hello\"").ExecutionLevel);
			Assert.Equal(Tpx.ExecutionLevel.User, Send("TPWrite,Hi,RAPID/T_ROB1/MainModule,user,\"Hello\"").ExecutionLevel);

			// ABORT in the name field makes this TPReadFK a TPAbort with Abort set.
			Tpx.TpxEventArgs args = Send("TPReadFK,ABORT,RAPID/T_ROB1/MainModule,\"Stopped\"");
			Assert.Equal(Tpx.TPAbort, args.InstructionName);
			Assert.True(args.Abort);

			Assert.Equal("a, b, c", Send("TPWrite,Hi,RAPID/T_ROB1/MainModule,\"a, b, c\"").Text);
		}

		[Fact]
		public void TPWrite()
		{
			Tpx.TpxEventArgs args = Send("TPWrite,Cycle,RAPID/T_ROB1/MainModule,\"Cycle started\"");

			Assert.Equal(Tpx.TPWrite, args.InstructionName);
			Assert.Equal("Cycle started", args.Text);
			Assert.Equal("T_ROB1", args.TaskName);

			args.Completed();
			Assert.Equal("TRUE", Answer(Module, "TPCompleted"));

			DateTime sent = DateTime.Now;
			args = Send("TPWrite,Cycle,RAPID/T_ROB1/MainModule,\"Cycle ended\"");
			Tpx.MessageInfo info = args.GetMessageInfo();
			Assert.Equal("Cycle ended", info.Text);
			Assert.Equal("T_ROB1", info.TaskName);
			// SentTime is the time Controller.Write stamped on the message, so it falls between
			// sent and the check.
			Assert.InRange(info.SentTime, sent, DateTime.Now);
		}

		[Fact]
		public void TPReadFK()
		{
			Setting(Module, "TPFK1", "\"Yes\"");
			Setting(Module, "TPFK2", "\"No\"");
			Tpx.TpReadFKEventArgs args = (Tpx.TpReadFKEventArgs)Send("TPReadFK,Go,RAPID/T_ROB1/MainModule,\"Go on?\"");

			// Here FunctionKeys has five entries: the quotes are stripped from TPFK1 and TPFK2,
			// and the unset keys are empty strings.
			Assert.Equal(new string[] {"Yes", "No", "", "", ""}, args.FunctionKeys);
			args.SetAnswer(DialogResult.Cancel);
			// For TPReadFK the dialog answer goes to TPAnswer, and Result stays unwritten.
			Assert.Equal("5", Answer(Module, "TPAnswer"));
			Assert.False(Answered(Module, "Result"));
		}

		[Fact]
		public void TPReadNum()
		{
			Tpx.TpReadNumEventArgs args = (Tpx.TpReadNumEventArgs)Send("TPReadNum,Count,RAPID/T_ROB1/MainModule,\"How many?\"");
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// German formatting would write 2,5; the expected 2.5 shows the answer ignores the
			// thread culture, which is restored in finally so later code on this thread is
			// unaffected.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				args.SetAnswer(2.5);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
			Assert.Equal("2.5", Answer(Module, "TPAnswer"));
		}

		[Fact]
		public void IMessageBox()
		{
			// Settings hold RAPID text: strings are quoted and MSGARRAY is a bracketed array.
			Setting(Module, "HEADER", "\"Check\"");
			Setting(Module, "ICON", "2");
			Setting(Module, "MSGARRAY", "[\"Line 1\",\"Line 2\"]");
			Setting(Module, "BUTTONS", "4");
			Setting(Module, "IMAGE", "\"robot.png\"");
			Tpx.TpReadFKEventArgs args = (Tpx.TpReadFKEventArgs)Send("IMessageBox,Box,RAPID/T_ROB1/MainModule,\"Box\"");

			Assert.Equal("Check", args.UIData.Header);
			Assert.Equal(MessageBoxIcon.Exclamation, args.UIData.Icon);
			// Without MESSAGE, the MSGARRAY lines are joined, each followed by a newline.
			Assert.Equal("Line 1\nLine 2\n", args.UIData.Message);
			Assert.True(args.UIData.ButtonsEnabled);
			Assert.Equal(MessageBoxButtons.YesNo, args.UIData.Buttons);
			Assert.Equal("robot.png", args.UIData.ImageName);
			// IMessageBox answers go to Result as the DialogResult number, No being 7, and
			// TPAnswer stays unwritten.
			args.SetAnswer(DialogResult.No);
			Assert.Equal("7", Answer(Module, "Result"));
			Assert.False(Answered(Module, "TPAnswer"));

			Assert.Equal(Tpx.IMessageBox, Send("IMsgBox,Box,RAPID/T_ROB1/MainModule,\"Box\"").InstructionName);
		}

		[Fact]
		public void MessageText()
		{
			Setting(Module, "MESSAGE", "\"One line\"");
			Setting(Module, "MSGARRAY", "[\"Line 1\",\"Line 2\"]");
			// MESSAGE takes precedence over MSGARRAY when both are set.
			Assert.Equal("One line", Send("IMessageBox,Box,RAPID/T_ROB1/MainModule,\"Box\"").UIData.Message);

			// A separate module path keeps these settings apart from those of MainModule; with
			// WRAP TRUE each line is followed by a space instead.
			Setting("RAPID/T_ROB1/Wrap", "WRAP", "TRUE");
			Setting("RAPID/T_ROB1/Wrap", "MSGARRAY", "[\"Line 1\",\"Line 2\"]");
			Assert.Equal("Line 1 Line 2 ", Send("IMessageBox,Box,RAPID/T_ROB1/Wrap,\"Box\"").UIData.Message);
		}

		[Fact]
		public void Buttons()
		{
			Setting("RAPID/T_ROB1/Texts", "BTNARRAY", "[\"Left\",\"Right\"]");
			Setting("RAPID/T_ROB1/Texts", "BUTTONS", "4");
			Tpx.UIDataExt data = Send("IMessageBox,Box,RAPID/T_ROB1/Texts,\"Box\"").UIData;
			Assert.Equal(new string[] {"Left", "Right"}, data.ButtonTexts);
			// Custom button texts switch off the standard buttons even though BUTTONS is 4.
			Assert.False(data.ButtonsEnabled);

			Setting("RAPID/T_ROB1/NoButtons", "BUTTONS", "-1");
			Assert.False(Send("IMessageBox,Box,RAPID/T_ROB1/NoButtons,\"Box\"").UIData.ButtonsEnabled);

			// An unknown BUTTONS value falls back to OK, still enabled.
			Setting("RAPID/T_ROB1/Unknown", "BUTTONS", "9");
			data = Send("IMessageBox,Box,RAPID/T_ROB1/Unknown,\"Box\"").UIData;
			Assert.True(data.ButtonsEnabled);
			Assert.Equal(MessageBoxButtons.OK, data.Buttons);

			// With no BUTTONS setting, IMessageBox defaults to enabled OK, while IListView has no
			// buttons enabled.
			data = Send("IMessageBox,Box,RAPID/T_ROB1/Default,\"Box\"").UIData;
			Assert.True(data.ButtonsEnabled);
			Assert.Equal(MessageBoxButtons.OK, data.Buttons);
			Assert.False(Send("IListView,List,RAPID/T_ROB1/Default,\"List\"").UIData.ButtonsEnabled);
		}

		[Fact]
		public void INumEntry()
		{
			Setting(Module, "INITVALUE", "5");
			Setting(Module, "MAXVALUE", "10.5");
			Setting(Module, "ASINTEGER", "TRUE");
			Tpx.TpReadNumEventArgs args = (Tpx.TpReadNumEventArgs)Send("INumEntry,Num,RAPID/T_ROB1/MainModule,\"Count\"");

			Assert.True(args.InitValueEnabled);
			Assert.Equal(5.0, args.InitValue);
			// Each limit has its own Enabled flag; MINVALUE was never written, so its flag is off.
			Assert.False(args.MinValueEnabled);
			Assert.True(args.MaxValueEnabled);
			Assert.Equal(10.5, args.MaxValue);
			Assert.True(args.AsInteger);
			args.SetAnswer(7);
			// INumEntry answers go to Result, whereas TPReadNum answers go to TPAnswer.
			Assert.Equal("7", Answer(Module, "Result"));
		}

		[Fact]
		public void INumTune()
		{
			Setting(Module, "INCREMENT", "0.25");
			Tpx.TpReadTuneEventArgs args = (Tpx.TpReadTuneEventArgs)Send("INumTune,Tune,RAPID/T_ROB1/MainModule,\"Speed\"");

			Assert.Equal(0.25, args.Increment);
		}

		[Fact]
		public void IAlphaEntry()
		{
			Setting(Module, "INITSTRING", "\"part A\"");
			Tpx.TpReadStrEventArgs args = (Tpx.TpReadStrEventArgs)Send("IAlphaEntry,Name,RAPID/T_ROB1/MainModule,\"Name\"");

			// The quotes of INITSTRING are stripped, and the answer is written back without
			// quotes.
			Assert.Equal("part A", args.InitString);
			args.SetAnswer("part B");
			Assert.Equal("part B", Answer(Module, "Result"));
		}

		[Fact]
		public void IListView()
		{
			// Each list item is an image name followed by a text.
			Setting(Module, "LISTITEMS", "[[\"img1\",\"First\"],[\"img2\",\"Second\"]]");
			Setting(Module, "DEFAULTINDEX", "1");
			Setting(Module, "BUTTONS", "2");
			Tpx.TpReadListEventArgs args = (Tpx.TpReadListEventArgs)Send("IListView,List,RAPID/T_ROB1/MainModule,\"Pick\"");

			Assert.Equal(new object[] {"First", "Second"}, args.Texts.ToArray());
			Assert.Equal(new object[] {"img1", "img2"}, args.ImageNames.ToArray());
			Assert.Equal(1, args.DefaultIndex);
			Assert.Equal(MessageBoxButtons.OKCancel, args.UIData.Buttons);

			// A DialogResult of -1 writes only ResultIndex; with OK both items are written, Result
			// as 1.
			args.SetAnswer(0, -1);
			Assert.Equal("0", Answer(Module, "ResultIndex"));
			Assert.False(Answered(Module, "Result"));
			args.SetAnswer(1, DialogResult.OK);
			Assert.Equal("1", Answer(Module, "ResultIndex"));
			Assert.Equal("1", Answer(Module, "Result"));
		}

		[Fact]
		public void WaitInstruction()
		{
			Setting(Module, "ARGS", "di1, 1");
			Setting(Module, "EXPR", "di1 = 1");
			Tpx.TpWaitxEventArgs args = (Tpx.TpWaitxEventArgs)Send("WaitDI,Wait,RAPID/T_ROB1/MainModule,\"Waiting\"");

			Assert.Equal("di1, 1", args.InputArgs);
			Assert.Equal("di1 = 1", args.InputExpr);
		}

		[Fact]
		public void UIShow()
		{
			Setting(Module, "AssemblyName", "\"Cell.dll\"");
			Setting(Module, "TypeName", "\"Cell.View\"");
			Setting(Module, "InitCmd", "\"start\"");
			Setting(Module, "InstanceID", "1");
			// GetInstanceID reads UIShowInstID, not InstanceID, hence 42 rather than 1.
			Setting(Module, "UIShowInstID", "42");
			Setting(Module, "Status", "3");
			Setting(Module, "boolNoCloseBtn", "TRUE");
			Tpx.TpUIShowEventArgs args = (Tpx.TpUIShowEventArgs)Send("UIShow,Show,RAPID/T_ROB1/MainModule,\"View\"");

			string initCmd;
			int instanceID, status;
			Assert.Equal("Cell.dll", args.AssemblyPath);
			Assert.Equal("Cell.View", args.TypeName);
			Assert.True(args.NoCloseBtn);
			Assert.True(args.GetInitCmd(out initCmd));
			Assert.Equal("start", initCmd);
			Assert.True(args.GetInstanceID(out instanceID));
			Assert.Equal(42, instanceID);
			Assert.True(args.GetStatus(out status));
			Assert.Equal(3, status);
			args.SetInstanceIDAnswer(43);
			Assert.Equal("43", Answer(Module, "UIShowInstID"));
			// SetStatusAnswer writes the status to both Status and TPError.
			args.SetStatusAnswer(-2);
			Assert.Equal("-2", Answer(Module, "Status"));
			Assert.Equal("-2", Answer(Module, "TPError"));

			// At a module with no settings, GetStatus returns false and SetStatusAnswer writes
			// TPError alone.
			args = (Tpx.TpUIShowEventArgs)Send("UIShow,Show,RAPID/T_ROB1/Bare,\"View\"");
			Assert.False(args.GetStatus(out status));
			args.SetStatusAnswer(-2);
			Assert.Equal("-2", Answer("RAPID/T_ROB1/Bare", "TPError"));
			Assert.False(Answered("RAPID/T_ROB1/Bare", "Status"));
		}

		[Fact]
		public void Simulator()
		{
			Tpx.TpxSimEventArgs received = null;
			// The anonymous handler keeps the last simulator args; TpxSimEvent is raised
			// separately from TpxEvent.
			_tpx.TpxSimEvent += delegate(object sender, Tpx.TpxSimEventArgs args) {received = args;};
			string item = DclBase.ControllerUrl + "/DHROOT/SIMInstruction";
			// Simulator messages are key=value pairs split by semicolons; infop becomes both Text
			// and InstructionName, and task stays a string.
			Controller.Write(item, "Value", "id=TPReadFK;task=2;infop=Go on?");

			Assert.Equal("Go on?", received.Text);
			Assert.Equal("Go on?", received.InstructionName);
			Assert.Equal("2", received.TaskNumber);
			string value;
			// Respond writes its reply to the same SIMInstruction item, keeping id and task and
			// setting simkey to 1 or 0.
			received.Respond(true);
			CmdServer.CreateCmdServer().Get(item, "Value", null, out value);
			Assert.Equal("id=TPReadFK;task=2;simkey=1", value);
			received.Respond(false);
			CmdServer.CreateCmdServer().Get(item, "Value", null, out value);
			Assert.Equal("id=TPReadFK;task=2;simkey=0", value);
		}

		[Fact]
		public void Errors()
		{
			// Too few fields make the parse throw out of Send, and no args reach the handler.
			Assert.Throws<GeneralException>(delegate {Send("TPWrite,Hello");});
			Assert.Single(_received);

			// Unquoted array elements also throw while the event is built.
			Setting(Module, "MSGARRAY", "[Line 1]");
			Assert.Throws<GeneralException>(delegate {Send("IMessageBox,Box,RAPID/T_ROB1/MainModule,\"Box\"");});
			Assert.Single(_received);
		}

		private Tpx _tpx;
		/// <summary>
		/// Holds the Empty marker first, then each delivered args in order.
		/// </summary>
		private ArrayList _received = new ArrayList();
	}
}
