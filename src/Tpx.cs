/*
 * Receives teach-pendant instruction notifications through a controller event subscription and
 * parses each comma-separated message into an instruction name, text, path and execution level.
 * Create then turns it into a typed event-args object, which reads extra dialog data through the
 * command server: header, icon, message lines, buttons, numeric limits and list items. Handlers
 * answer through the args' SetAnswer methods, which write results back under the same instruction
 * path using the owning Tpx's command server. A second subscription carries simulator messages,
 * parsed into TpxSimEventArgs and answered with Respond. The constructor creates the event and
 * command servers and Dispose releases them; adding the first handler subscribes and removing the
 * last one unsubscribes.
 */
namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	using System;
	using System.IO;
	using System.Windows.Forms;
	using System.Collections;
	using System.Text;
	using System.Drawing;
	using System.Reflection;
	using System.Globalization;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.Dcl.Internal;

	/// <summary>
	/// Holds one EventServer and one CmdServer for its lifetime. The nested args classes reach back
	/// into the owning instance's _cmdSvr to write answers, so those answers depend on a field that
	/// Dispose sets to null.
	/// </summary>
	internal class Tpx : IDisposable
	{
		#region Public members

		// Instruction names
		public const string TPAbort				= "TPAbort";
		public const string TPWrite				= "TPWrite";
		public const string TPPrint				= "TPPrint";
		public const string TPReadFK			= "TPReadFK";
		public const string TPReadNum			= "TPReadNum";
		public const string TPReadDnum			= "TPReadDnum";
		public const string TPReadStr			= "TPReadStr";
		public const string TPErase				= "TPErase";
		public const string TPShow				= "TPShow";
		/// <summary>
		/// The wait constants hold names without the TP prefix; matching in Create uses these
		/// string values, not the constant names.
		/// </summary>
		public const string TPWaitDI			= "WaitDI";
		public const string TPWaitDO			= "WaitDO";
		public const string TPWaitAI			= "WaitAI";
		public const string TPWaitAO			= "WaitAO";
		public const string TPWaitGI			= "WaitGI";
		public const string TPWaitGO			= "WaitGO";
		public const string TPWaitUntil			= "WaitUntil";
		public const string UIMsgWrite			= "UIMsgWrite";
		public const string IMsgBox				= "IMsgBox";
		public const string IMessageBox			= "IMessageBox";
		public const string INumEntry			= "INumEntry";
		public const string IDnumEntry			= "IDnumEntry";
		public const string INumTune			= "INumTune";
		public const string IDnumTune			= "IDnumTune";
		public const string IAlphaEntry			= "IAlphaEntry";
		public const string IListView			= "IListView";

		/// <summary>
		/// Appended to DclBase.ControllerUrl both for the simulator subscription and, in
		/// TpxSimEventArgs.Respond, as the node the answer is written to.
		/// </summary>
		private const string SIMURL				= "/DHROOT/SIMInstruction";
		public delegate void TpxEventHandler(object sender, TpxEventArgs instr);
		public delegate void TpxSimEventHandler(object sender, TpxSimEventArgs instr);
		/// <summary>
		/// The custom accessors tie the controller subscription to the handler list, so one
		/// subscription serves any number of handlers.
		/// </summary>
		public event TpxEventHandler TpxEvent
		{
			add
			{
				try
				{
					// Only the first handler creates and registers the subscription; later adds
					// just chain onto the delegate. Because the handler is added after Subscribe,
					// an exception from Subscribe leaves _tpxEvent null, so the next add tries to
					// subscribe again.
					if (_tpxEvent == null)
					{
						// Watches the Value attribute of the TP instruction node at high priority;
						// each change is delivered to OnTpxEvent.
						_dSub = new DataSubscription(DclBase.ControllerUrl + @"/DHROOT/TPInstruction", "Value",
							string.Empty, true,
							new EventServerHandler(OnTpxEvent), 0u, EventPriority.High);
						_eServer.Subscribe(ref _dSub);
						_tpxEvent += value;
					}
					else
					{
						_tpxEvent += value;
					}
					// Simulate event delivered, needed for handling
					// pending UI:s that are already available.
					if(value != null) 
						value(this, TpxEventArgs.Empty);
				}
				catch(GeneralException ge)
				{
					// ER_CODE_NotExist is passed to ReThrowException; any other GeneralException,
					// and any other exception type below, is passed to GenerateException.
					if(ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_NotExist)
						ExceptionHelp.ReThrowException(this, "add_TpxEvent", ge);
					else
						ExceptionHelp.GenerateException(this, "add_TpxEvent", ge);
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this, "add_TpxEvent", e);
				}
			}
			remove
			{
				try 
				{
					_tpxEvent -= value;
					// Unsubscribes only when the last handler is gone. The _eServer check covers
					// removal after Dispose, which nulls the event server.
					if (_tpxEvent == null && _eServer != null)
						_eServer.Unsubscribe(_dSub);
				}
				catch(GeneralException ge)
				{
					if (ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_NotExist)
						ExceptionHelp.ReThrowException(this, "remove_TpxEvent", ge);
					else
						ExceptionHelp.GenerateException(this, "remove_TpxEvent", ge);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "remove_TpxEvent", e);
				}
			}
		}
		/// <summary>
		/// Event that delivers messages from the simkernel simulator. 
		/// </summary>
		public event TpxSimEventHandler	TpxSimEvent
		{
			add
			{
				try
				{
					// Same first-add pattern as TpxEvent, but with default priority and without
					// the synthetic empty event sent to a new handler.
					if (_tpxSimEvent == null)
					{
						_dSubSim = new DataSubscription(DclBase.ControllerUrl+SIMURL, "Value",
							string.Empty, true,
							new EventServerHandler(OnTpxSimEvent), 0u);
						_eServer.Subscribe(ref _dSubSim);
						_tpxSimEvent += value;
					}
					else
					{
						_tpxSimEvent += value;
					}
				}
				catch(GeneralException ge)
				{
					if (ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_NotExist)
						ExceptionHelp.ReThrowException(this, "add_TpxSimEvent", ge);
					else
						ExceptionHelp.GenerateException(this, "add_TpxSimEvent", ge);
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this, "add_TpxSimEvent", e);
				}
			}
			remove
			{
				try 
				{
					_tpxSimEvent -= value;
					// The simulator subscription is dropped once no simulator handler remains and
					// the event server still exists.
					if (_tpxSimEvent == null && _eServer != null)
						_eServer.Unsubscribe(_dSubSim);
				}
				catch(GeneralException ge)
				{
					if (ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_NotExist)
						ExceptionHelp.ReThrowException(this, "remove_TpxSimEvent", ge);
					else
						ExceptionHelp.GenerateException(this, "remove_TpxSimEvent", ge);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "remove_TpxSimEvent", e);
				}
			}
		}
		// Public structures & types
		public enum ExecutionLevel
		{
			/// <summary>
			/// ParseExecLevel maps the optional fourth message field onto these; any word other
			/// than TRAP or USER becomes Normal.
			/// </summary>
			Normal = 0,
			Trap,
			User
		}
		#endregion 

		#region Constructors and destructor
		static Tpx() {}

		/// <summary>
		/// Creates both servers up front. The event accessors need _eServer and every answer method
		/// needs _cmdSvr, so these must exist before any handler is added.
		/// </summary>
		public Tpx()
		{
			_eServer = EventServer.CreateEventServer();
			_cmdSvr = CmdServer.CreateCmdServer();
		}
		
		// Implementing the Dispose pattern
		public void Dispose()
		{
			// Only disposes and nulls the two servers; the handler delegates stay assigned, and
			// the null checks make repeated calls harmless.
			if (_eServer != null)
			{
				_eServer.Dispose();
				_eServer = null;
			}

			if (_cmdSvr != null)
			{
				_cmdSvr.Dispose();
				_cmdSvr = null;
			}
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Removes every double-quote character, not only the enclosing pair. For example
		/// "\"Ready\"" becomes Ready and "a\"b" becomes ab. Text without quotes is returned
		/// unchanged.
		/// </summary>
		private static string TaBortDubbelFnuttarna(string text)
		{
			try
			{
				int index = text.IndexOf("\"");
				if (index >= 0)
					text = text.Replace("\"", "");  // Should only have to remove the first and last ones...
															// ...but who cares see RAPID speak p. 233
				return text;
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("Dcl.Tpx", "TaBortDubbelFnuttarna", e);
				return text;
			}
		}

		/// <summary>
		/// The comparison ignores case, so "trap" gives Trap. "NORMAL", an unknown word or an empty
		/// field all give Normal.
		/// </summary>
		private static ExecutionLevel ParseExecLevel(string text)
		{
			try
			{
				switch (text.ToUpper())
				{
					case "TRAP":
						return ExecutionLevel.Trap;
					case "USER":
						return ExecutionLevel.User;
					default: //"NORMAL"
						return ExecutionLevel.Normal;
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("Dcl.Tpx", "ParseExecLevel", e);
				return ExecutionLevel.Normal;
			}
		}

		/// <summary>
		/// Parses a message of the form name,text,path[,level],"tptext" and raises TpxEvent with
		/// the args from TpxEventArgs.Create. For example, TPReadNum,T,RAPID/T_ROB1/X,TRAP,"Enter"
		/// gives name TPReadNum, text T, path RAPID/T_ROB1/X, level Trap and TP text Enter.
		/// </summary>
		private void OnTpxEvent(EventServerMsg evtMsg)
		{
			try
			{
				// Returns early when every handler was removed after the message was queued.
				if (_tpxEvent == null)
					return;

                
				string data = evtMsg.Data;
				string instructionName;
				string path;
				string tpString;
				string txt;
				ExecutionLevel executionLevel = ExecutionLevel.Normal;
				int startIndex, endIndex;

				// The first three fields must each end in a comma. A missing comma makes IndexOf
				// return -1, Substring then throws, and the general catch handles it.
				endIndex = data.IndexOf(',');

				instructionName = data.Substring(0, endIndex);
                
				// Both indices move just past the comma found; each field is the span from there
				// to the next comma.
				startIndex = endIndex += 1;
				endIndex = data.IndexOf(',', startIndex);
				txt = data.Substring(startIndex, endIndex - startIndex);
               
				startIndex = endIndex += 1;
				endIndex = data.IndexOf(',', startIndex);
				path = data.Substring(startIndex, endIndex - startIndex);                

				// The level field is optional. If the character after the third comma is a quote,
				// the quoted text starts there and executionLevel stays Normal.
				if (data[endIndex + 1] != '"')
				{
					startIndex = endIndex += 1;
					endIndex = data.IndexOf(',', startIndex);
					executionLevel = ParseExecLevel(data.Substring(startIndex, endIndex - startIndex));
				}

				startIndex = endIndex += 1;
                // Takes everything from the current position through the last quote in the
                // message, so commas inside the quoted text are kept. The quotes are then
                // stripped.
                tpString = TaBortDubbelFnuttarna(data.Substring(startIndex, data.LastIndexOf("\"") - startIndex + 1));
				// The text field ABORT turns the instruction name into TPAbort, which is what
				// TpxEventArgs.Abort tests.
				if(txt == "ABORT") instructionName = TPAbort;

				// Create reads any extra dialog data synchronously through the command server, so
				// handlers receive fully populated args.
				TpxEventArgs arg = TpxEventArgs.Create(this, instructionName, tpString, path,
					evtMsg.Time, executionLevel);
				// Handlers run synchronously inside this event-server callback.
				_tpxEvent(this, arg);

			}
			catch (GeneralException ge)
			{
				// The listed path, executor, lookup and communication codes go to
				// ReThrowException; any other GeneralException goes to GenerateException.
				if (ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_UnknownPath ||
					ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_NoExecutor ||
					ge.HResult == (int)ReturnCodeRobAPI.ER_OBJECT_NOT_FOUND ||
					ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_OPCOMMUNICATION ||
					ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_OPDISCONNECT || ge.HResult == (int)ReturnCodeRobAPI.ER_INDEX_OUT_OF_RANGE)
				{
					ExceptionHelp.ReThrowException(this, "OnTpxEvent", ge);
				}
				else
				{
					ExceptionHelp.GenerateException(this, "OnTpxEvent", ge);
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "OnTpxEvent", e);
			}
		}

		/// <summary>
		/// Splits a simulator message at ";infop=". The part before becomes the reply path and the
		/// part after becomes both name and text. The task number is whatever follows the last '='
		/// in the part before. For example "a=1;b=3;infop=Hi" gives rest "a=1;b=3", task "3" and
		/// text "Hi". Without the marker all three stay empty.
		/// </summary>
		private void OnTpxSimEvent(EventServerMsg evtMsg)
		{
			try
			{
				if (_tpxSimEvent == null)
					return;

				string data = evtMsg.Data;
				string path = string.Empty;
				string rest = string.Empty;
				string task = string.Empty;

				TpxSimEventArgs arg = new TpxSimEventArgs(this);
				int indx = data.IndexOf(";infop=");
				if(indx > -1)
				{
					rest = data.Substring(0, indx); //instruction info
					path = data.Substring(indx+7);  //task info
					//find task number
					task = rest.Substring(rest.LastIndexOf("=")+1);

				}
				// adding support for multiline messages that uses
				// the \n character from within the RAPID program
				path = path.Replace("\n", "@");
				// Together with the line above: each lone newline becomes '@' and a doubled
				// newline collapses to one. For example "x\n\ny" becomes "x\ny" and "x\ny" becomes
				// "x@y".
				path = path.Replace("@@", "\n");

				arg._instructionName = path;
				// SetPath keeps rest as the prefix that Respond sends back with the simulated key
				// appended.
				arg.SetPath(rest);
				arg._taskNo = task;
				arg._text = path;


				_tpxSimEvent(this, arg);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "OnTpxSimEvent", e);
			}
		}
		#endregion

		#region Private classes
		/// <summary>
		/// Plain holder for a response: who raised it, the pressed button's text and index, and a
		/// selected list index.
		/// </summary>
		internal class OPMessageResponse
		{
			internal object Originator
			{
			    get { return originator; }
			    set { originator = value; }
			}

			internal string ButtonText
			{
			    get { return btnText; }
			    set { btnText = value; }
			}

			internal int ButtonIndex
			{
			    get { return btnIndex; }
			    set { btnIndex = value; }
			}

			internal int ListIndex
			{
			    get { return listIndex; }
			    set { listIndex = value; }
			}

			private object		originator;
			private string		btnText;
			private int			btnIndex;
			private int			listIndex;
		}

		/// <summary>
		/// ArrayList capped at maxItems. Add appends and, once the count exceeds the cap, drops the
		/// oldest entry at index 0; with maxItems 3, adding a fourth item removes the first. The
		/// returned index comes from base.Add before the trim, so after a trim the new item
		/// actually sits one position lower.
		/// </summary>
		private class MessageList : ArrayList
		{
			public MessageList(int maxItems)
			{
				_maxItems = maxItems;
			}

			public override int Add(object value)
			{
				int ret = -1;
				try
				{
					// The append and the trim run under one lock on the list itself. Only Add is
					// overridden.
					lock(this)
					{
						ret = base.Add(value);
						if(base.Count > _maxItems)
							base.RemoveAt(0);
					}
				
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this, "Add", e);
				}
				return ret;
			}

			private int _maxItems;
		}
		#endregion

		#region Internal and protected classes
		// Structures
		internal struct MessageInfo
		{
			/// <summary>
			/// Snapshot of one event's name, text, task and send time, filled by
			/// TpxEventArgs.GetMessageInfo. The constructor starts every string as empty.
			/// </summary>
			internal MessageInfo(DateTime sentTime)
			{
				_sentTime = sentTime;
				_instructionName = _taskName = _text = string.Empty;
			}
			public string Text
			{
				get{return _text;}
			}
			public string TaskName
			{
				get{return _taskName;}
			}
			public DateTime SentTime
			{
				get{return _sentTime;}
			}
			internal string _instructionName;
			internal string _text;
			internal string _taskName;
			internal DateTime _sentTime;
		}

		/// <summary>
		/// Base args for every controller instruction. Create chooses the derived type by
		/// instruction name and sets the shared fields last. Answers go to _path plus a node name:
		/// path RAPID/T_ROB1/X and node Result give {url}/RAPID/T_ROB1/X/Result.
		/// </summary>
		internal class TpxEventArgs : DclEventArgs
		{
			/// <summary>
			/// Shared instance with no owning Tpx, sent to each newly added TpxEvent handler. Its
			/// answer methods send nothing because they check for a null _tpx.
			/// </summary>
			public static readonly TpxEventArgs Empty = new TpxEventArgs(null);
			internal TpxEventArgs(Tpx tpx)
			{
				try
				{
					_tpx = tpx;
					_instructionName = string.Empty;
					_text = string.Empty;
					_taskName = string.Empty;
					_path = string.Empty;
					_uiData = null;
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this, "TpxEventArgs", e);
				}
			}

			/// <summary>
			/// True only when OnTpxEvent substituted TPAbort for an ABORT message.
			/// </summary>
			public bool Abort
			{
				get {return _instructionName == TPAbort;}
			}
			public string InstructionName
			{
				get {return _instructionName;}
			}
			public string Text
			{
				get {return _text;}
			}
			public string TaskName
			{
				get {return _taskName;}
			}
			public UIDataExt UIData
			{
				get {return _uiData;}
			}
			public ExecutionLevel ExecutionLevel
			{
				get {return _executionLevel;}
			}
			public string Path
			{
				get {return _path;}
			}

			/// <summary>
			/// Copies the name, text, task and event time into a value-type snapshot.
			/// </summary>
			internal MessageInfo GetMessageInfo()
			{
				MessageInfo info = new MessageInfo(_time);
				info._instructionName = _instructionName;
				info._text = _text;
				info._taskName = TaskName;
				return info;
			}

			// Answer methods, for the use of derived classes.
			/// <summary>
			/// When an UIShow instructions ends in the TPFrame this method can be 
			/// called to clear the window. 
			/// </summary>
			public void Completed()
			{
				// Writes TRUE to TPCompleted under the instruction path, for example
				// {url}/RAPID/T_ROB1/X/TPCompleted. Nothing is sent when there is no owning Tpx.
				try
				{
					if(_tpx != null)
						_tpx._cmdSvr.Set(_path + "TPCompleted", "ValueTPx", "TRUE");
				}
				catch(GeneralException ge)
				{
					if (ge.HResult == (int)ReturnCodeRobAPI.ER_ARGUMENT_OPC_ITEM ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_INDEX_OUT_OF_RANGE ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_NoExecutor ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_OBJECT_NOT_FOUND ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_UnknownPath ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_PathToLong ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_INVALID_ARGUMENT ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_OPCOMMUNICATION ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_OPDISCONNECT)
					{
						ExceptionHelp.ReThrowException(this, "Completed", ge);
					}
					else
					{
						ExceptionHelp.GenerateException(this, "Completed", ge);
					}
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this, "Completed", e);
				}
			}

			/// <summary>
			/// Common writer for every answer: sets the ValueTPx attribute of _path + arg to the
			/// answer string. The derived SetAnswer methods choose arg, such as Result, TPAnswer or
			/// ResultIndex.
			/// </summary>
			protected internal void SetAnswerEx(string arg, string answer)
			{
				try
				{
					if (_tpx != null)
						_tpx._cmdSvr.Set(_path + arg, "ValueTPx", answer);
				}
				catch(GeneralException ge)
				{
					if (ge.HResult == (int)ReturnCodeRobAPI.ER_ARGUMENT_OPC_ITEM ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_INDEX_OUT_OF_RANGE ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_NoExecutor ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_OBJECT_NOT_FOUND ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_UnknownPath ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_PathToLong ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_INVALID_ARGUMENT ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_OPCOMMUNICATION ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_OPDISCONNECT)
					{
						ExceptionHelp.ReThrowException(this, "SetAnswerEx", ge);
					}
					else
					{
						ExceptionHelp.GenerateException(this, "SetAnswerEx", ge);
					}
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "SetAnswerEx", e);
				}
			}

			/// <summary>
			/// Reads the Value of one controller node and returns true on success. Returns false
			/// when the node is missing (unknown name, unknown path or object not found), so
			/// callers can treat absent fields as optional. Any other GeneralException goes to
			/// ReThrowException and other exceptions to GenerateException. value starts as empty.
			/// </summary>
			private static bool GetData(CmdServer cServer, string path, out string value)
			{
				value = string.Empty;

				try
				{
					cServer.Get(path, "Value", null, out value);
					return true;
				}
				catch(GeneralException ge)
				{
					if(ge.HResult != (int)ReturnCodeRobAPI.ER_CODE_UnknownName &&
						ge.HResult != (int)ReturnCodeRobAPI.ER_CODE_UnknownPath &&
						ge.HResult != (int)ReturnCodeRobAPI.ER_OBJECT_NOT_FOUND) // With Placketless install the error code is hardcoded to "ER_OBJECT_NOT_FOUND"
						ExceptionHelp.ReThrowException("TpxEventArgs", "GetData", ge);
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException("TpxEventArgs", "GetData", e);
				}
				return false;
			}

			/// <summary>
			/// path is a format string whose {0} is the controller URL and {1} the field name, as
			/// built in Create. For example "{0}/RAPID/T_ROB1/X/{1}" with HEADER reads
			/// {url}/RAPID/T_ROB1/X/HEADER.
			/// </summary>
			private static void GetHeaderIcon(CmdServer cServer, string path, ref UIDataExt data)
			{
				try
				{
					string value;
					GetData(cServer, string.Format(path, DclBase.ControllerUrl, "HEADER"), out value);
					data._header = TaBortDubbelFnuttarna(value);
					// ICON is parsed only if it could be read. 1, 2 and 3 map to Asterisk,
					// Exclamation and Hand, and any other number to None; a non-numeric value ends
					// in the general catch.
					if(GetData(cServer, string.Format(path, DclBase.ControllerUrl, "ICON"), out value))
						switch(int.Parse(value))
					{
						case 1:
							data._icon = MessageBoxIcon.Asterisk;
							break;
						case 2:
							data._icon = MessageBoxIcon.Exclamation;
							break;
						case 3:
							data._icon = MessageBoxIcon.Hand;
							break;
						default:
							data._icon = MessageBoxIcon.None;
							break;
					}
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException("TpxEventArgs", "GetHeaderIcon", ge);
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException("TpxEventArgs", "GetHeaderIcon", e);
				}
			}

			/// <summary>
			/// A single MESSAGE value wins. Otherwise lines come from MSGARRAY, each followed by a
			/// space when WRAP is TRUE or by a newline otherwise. For example, items A and B give
			/// "A B " with wrap and "A\nB\n" without.
			/// </summary>
			private static void GetMessage(CmdServer cServer, string path, ref UIDataExt data)
			{
				try
				{
					string value;
					// Check if text or image is present
					if(GetData(cServer, string.Format(path, DclBase.ControllerUrl, "MESSAGE"), out value))
					{
						data._message = TaBortDubbelFnuttarna(value);
						return;
					}

					bool wrap = false;
					if(GetData(cServer, string.Format(path, DclBase.ControllerUrl, "WRAP"), out value) &&
						value.ToUpper() == "TRUE")
						wrap = true;

					ArrayList items = new ArrayList();
					string itemPath = string.Format(path, DclBase.ControllerUrl, "MSGARRAY");
					try
					{
						if(GetData(cServer, itemPath, out value))
						{
							// Drops the outer bracket characters; GetNextItem then takes one
							// quoted item per pass until nothing remains, so ["A","B"] yields A
							// and then B.
							value = value.Substring(1, value.Length - 2);
							while(value.Length != 0)
							{
								items.Add(GetNextItem(ref value));
							}
						}
					}
					catch(GeneralException ge)
					{
						// When the whole array cannot be read at once, elements are read one by
						// one as MSGARRAY{1}, MSGARRAY{2} and so on, each with its first and last
						// characters dropped, until a read gives an empty value.
						if(ge.HResult == (int)ReturnCodeRobAPI.ER_INDEX_OUT_OF_RANGE) // Supported by "OldEvent"
						{
							string name;
							int index = 1;
							value = "DUMMY";
							while(value != string.Empty)
							{
								name = "MSGARRAY{" + index + "}";
								itemPath = string.Format(path, DclBase.ControllerUrl, name);
								if(GetData(cServer, itemPath, out value))
								{
									value = value.Substring(1, value.Length - 2);
									items.Add(value);
								}
								++index;
							}
						}
						else
						{
							ExceptionHelp.ReThrowException("TpxEventArgs", "GetMessage", ge);
						}
					}
					StringBuilder sb = new StringBuilder();
					foreach(string str in items)
					{
						sb.Append(str);
						if(wrap)
							sb.Append(" ");
						else
							sb.Append("\n");
					}
					data._message = sb.ToString();
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException("TpxEventArgs", "GetMessage", ge);
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException("TpxEventArgs", "GetMessage", e);
				}
			}

			/// <summary>
			/// Codes 0 to 5 select the standard button sets noted below; any other code falls
			/// through to OK.
			/// </summary>
			private static MessageBoxButtons ParseButtons(int buttonData)
			{
				try
				{
					switch(buttonData)
					{
						case 0: //BTN_OK
							return MessageBoxButtons.OK;
						case 1: //BTN_ABORT_RETRY_IGNORE
							return MessageBoxButtons.AbortRetryIgnore;
						case 2: //BTN_OK_CANCEL
							return MessageBoxButtons.OKCancel;
						case 3: //BTN_RETRY_CANCEL
							return MessageBoxButtons.RetryCancel;
						case 4: //BTN_YES_NO
							return MessageBoxButtons.YesNo;
						case 5://BTN_YES_NO_CANCEL
							return MessageBoxButtons.YesNoCancel;
						default:
							break;
					}
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException("TpxEventArgs", "ParseButtons", e);
				}
				return MessageBoxButtons.OK;
			}

			/// <summary>
			/// Turns the dialog result into the button index written back as an answer. For example
			/// Yes gives 6, and None or any result not listed gives 0.
			/// </summary>
			protected internal static int ParseDialogResult(DialogResult res)
			{		
				try
				{
					switch(res)
					{
						case DialogResult.OK:
							return 1; //BTN_OK_INDEX;
						case DialogResult.Abort:
							return 2; //BTN_ABORT_INDEX;
						case DialogResult.Retry:
							return 3; //BTN_RETRY_INDEX;
						case DialogResult.Ignore:
							return 4; //BTN_IGNORE_INDEX;
						case DialogResult.Cancel:
							return 5; //BTN_CANCEL_INDEX;
						case DialogResult.Yes:
							return 6; //BTN_YES_INDEX;
						case DialogResult.No:
							return 7; //BTN_NO_INDEX;
					}
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException("TpxEventArgs", "ParseButtons", e);
				}
				return 0; //BTN_INVALID_INDEX;
			}

			/// <summary>
			/// Custom texts in BTNARRAY take precedence. Otherwise BUTTONS selects a standard set
			/// unless it is -1, which leaves buttons disabled. With neither node present, defaultOk
			/// enables a plain OK. The BTNARRAY branch fills texts without setting _buttonsEnabled.
			/// </summary>
			private static void GetButtons(CmdServer cServer, string path, ref UIDataExt data,
				bool defaultOk)
			{
				try
				{
					string value;
					if(GetData(cServer, string.Format(path, DclBase.ControllerUrl, "BTNARRAY"), out value))
					{
						ArrayList texts = new ArrayList();

						value = value.Substring(1, value.Length - 2);
						while(value.Length != 0)
						{
							texts.Add(GetNextItem(ref value));
						}
						data._buttonTexts = new string[texts.Count];
						texts.CopyTo(data._buttonTexts, 0);
					}
					else if(GetData(cServer, string.Format(path, DclBase.ControllerUrl, "BUTTONS"), out value))
					{
						int buttons = int.Parse(value);
						if(buttons != -1)
						{
							data._buttonsEnabled = true;
							data._buttons = ParseButtons(buttons);
						}
					}
					else if(defaultOk)
					{
						data._buttonsEnabled = true;
						data._buttons = MessageBoxButtons.OK;
					}
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException("TpxEventArgs", "GetMessageLines", ge);
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException("TpxEventArgs", "GetMessageLines", e);
				}
			}

			/// <summary>
			/// Builds the args for one message. A non-empty path becomes the format "{0}/path/{1}"
			/// used to read each optional field. With an empty path the other branches skip these
			/// reads, but the UIShow branch reads regardless. After the switch, the shared fields
			/// are set the same way for every type.
			/// </summary>
			internal static TpxEventArgs Create(
				Tpx parent,
				string instructionName, 
				string tpText,
				string path,
				DateTime time,
				ExecutionLevel execLevel)
			{
				TpxEventArgs retVal = null;
				string result;
				string registerPath = string.Empty;
				if(path != string.Empty)
					registerPath = "{0}/" + path + "/{1}";

				try
				{
					// Create the argument
					switch(instructionName)
					{
						case TPReadFK:
							retVal = new TpReadFKEventArgs(parent);
							if(registerPath != string.Empty)
							{
								TpReadFKEventArgs fk = (TpReadFKEventArgs)retVal;
								registerPath = string.Format(registerPath, DclBase.ControllerUrl, "TPFK");
								// Reads TPFK1 through TPFK5 into FunctionKeys[0] to [4]; for
								// example i = 3 reads .../TPFK3 into index 2.
								for(int i = 1; i < 6; ++i)
								{
									GetData(parent._cmdSvr, registerPath + i, out result);
									fk.FunctionKeys[i - 1] = TaBortDubbelFnuttarna(result);
								}
							}
							break;
						case TPReadNum:
						case TPReadDnum:
							retVal = new TpReadNumEventArgs(parent);
							break;
						case IMsgBox:
						case IMessageBox:
							// Message boxes reuse TpReadFKEventArgs for its SetAnswer. A non-null
							// _uiData makes that SetAnswer write to Result rather than TPAnswer.
							retVal = new TpReadFKEventArgs(parent);
							if(registerPath != string.Empty)
							{
								retVal._uiData = new UIDataExt();
								GetHeaderIcon(parent._cmdSvr, registerPath, ref retVal._uiData);
								GetMessage(parent._cmdSvr, registerPath, ref retVal._uiData);
								GetButtons(parent._cmdSvr, registerPath, ref retVal._uiData, true);
								GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, "IMAGE"), out result);
								retVal._uiData._imageName = TaBortDubbelFnuttarna(result);
							}
							instructionName = IMessageBox; // IMsgBox If-instructions are removed from RAPID
							break;
						case INumEntry:
						case IDnumEntry:
						case INumTune:
						case IDnumTune:
							// Entry instructions get TpReadNumEventArgs and tune instructions the
							// derived TpReadTuneEventArgs, so the cast to TpReadNumEventArgs below
							// works for both.
							if(instructionName == INumEntry || instructionName == IDnumEntry)
								retVal = new TpReadNumEventArgs(parent);
							else
								retVal = new TpReadTuneEventArgs(parent);
							if(registerPath != string.Empty)
							{
								retVal._uiData = new UIDataExt();
								TpReadNumEventArgs num = (TpReadNumEventArgs)retVal;
								GetHeaderIcon(parent._cmdSvr, registerPath, ref retVal._uiData);
								GetMessage(parent._cmdSvr, registerPath, ref retVal._uiData);

								//Init Value
								if(GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, "INITVALUE"), out result))
									num.SetInitValue(result);

								//Min Value
								if(GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, "MINVALUE"), out result))
									num.SetMinValue(result);

								//Max Value
								if(GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, "MAXVALUE"), out result))
									num.SetMaxValue(result);

								// Entry dialogs take ASINTEGER, true only if present and TRUE.
								// Tune dialogs instead parse INCREMENT with the invariant culture,
								// so "0.5" gives 0.5 in place of the default 1.
								if(instructionName == INumEntry|| instructionName == IDnumEntry)
									num._asInteger = GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, "ASINTEGER"), out result)
										&& result.ToUpper() == "TRUE";
								else
								{
									TpReadTuneEventArgs tune = (TpReadTuneEventArgs)retVal;
									GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, "INCREMENT"), out result);
									tune._increment = double.Parse(result, NumberFormatInfo.InvariantInfo);
								}
							}
							break;
						// Each *Present flag records whether its node could be read, so the Get
						// methods on TpUIShowEventArgs can report absence separately from the
						// value.
						case "UIShow":
									TpUIShowEventArgs msg = new TpUIShowEventArgs(parent);
									retVal = msg;
									string returnValue;
									bool success = GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, TpUIShowEventArgs.ASSEMBLY_NAME), out returnValue);
									if (success)
									{
										msg._assemblyPath = TaBortDubbelFnuttarna(returnValue);
									}
									success = GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, TpUIShowEventArgs.TYPE_NAME), out returnValue);
									if (success)
									{
										msg._typeName = TaBortDubbelFnuttarna(returnValue);
									}
									success = GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, TpUIShowEventArgs.INIT_CMD), out returnValue);
									msg._initCmdPresent = success;
									if (success)
									{
										msg._initCmd = TaBortDubbelFnuttarna(returnValue);
									}
									success = GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, TpUIShowEventArgs.INSTANCE_ID), out returnValue);
									msg._instanceIDPresent = success;
									if (success)
									{
										// Presence is tested on INSTANCE_ID, but the number itself
										// is read from UI_SHOW_INST_ID.
										GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, TpUIShowEventArgs.UI_SHOW_INST_ID), out returnValue);
										msg._instanceID = int.Parse(returnValue, NumberStyles.AllowExponent);
									}
									success = GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, TpUIShowEventArgs.STATUS), out returnValue);
									msg._statusPresent = success;
									if (success)
									{
										msg._status = Convert.ToInt32(returnValue);
									}
									success = GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, TpUIShowEventArgs.NO_CLOSE_BTN), out returnValue);
									if (success)
									{
										// Convert.ToBoolean accepts True or False in any case; a
										// missing node leaves the flag false.
										msg._noCloseBtn = Convert.ToBoolean(returnValue);
									}
									else
									{
										msg._noCloseBtn = false;
									}
									break;
						// Reads header, icon, message and INITSTRING; TpReadStrEventArgs.SetAnswer
						// sends the reply to Result.
						case IAlphaEntry:
									TpReadStrEventArgs tres = new TpReadStrEventArgs(parent);
									retVal = tres;
									if(registerPath != string.Empty)
									{
										retVal._uiData = new UIDataExt();
										GetHeaderIcon(parent._cmdSvr, registerPath, ref retVal._uiData);
										GetMessage(parent._cmdSvr, registerPath, ref retVal._uiData);

										GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, "INITSTRING"), out result);
										tres._initString = TaBortDubbelFnuttarna(result);
									}
									break;
						// List views read header and icon, buttons without the default OK, an
						// optional DEFAULTINDEX, and the LISTITEMS pairs.
						case IListView:
									TpReadListEventArgs trea = new TpReadListEventArgs(parent);
									retVal = trea;
									if(registerPath != string.Empty)
									{
										retVal._uiData = new UIDataExt();
										GetHeaderIcon(parent._cmdSvr, registerPath, ref retVal._uiData);
										GetButtons(parent._cmdSvr, registerPath, ref retVal._uiData, false);

										if(GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, "DEFAULTINDEX"), out result))
											trea._defaultIndex = int.Parse(result);

										try
										{
											if(GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, "LISTITEMS"), out result))
											{
												// Drops the first two characters, then each pass
												// takes an image name and a text and skips past the
												// next '['. For example [["a","b"],["c","d"]] gives
												// images a, c and texts b, d. The loop stops when
												// both items are empty or no '[' remains.
												result = result.Substring(2, result.Length - 2);
												while(result.Length != 0)
												{
													string image, text;
													image = GetNextItem(ref result);
													text = GetNextItem(ref result);
													if(image == string.Empty && text == string.Empty)
														break;
													trea._imageNames.Add(image);
													trea._texts.Add(text);
													int i = result.IndexOf('[');
													if(i == -1)
														break;
													result = result.Substring(i + 1);
												}
											}
										}
										catch(GeneralException ge)
										{
											// Fallback that reads LISTITEMS{ 1 }, LISTITEMS{ 2 }
											// and so on; the doubled braces in the format produce
											// literal braces. It stops at the first read that
											// fails or at an element whose two items are both
											// empty.
											if(ge.HResult == (int)ReturnCodeRobAPI.ER_INDEX_OUT_OF_RANGE) // Supported by "OldEvent"
											{
												string name;
												bool noMoreItems = true;
												int index = 1;
												while(noMoreItems)
												{
													name = string.Format("LISTITEMS{{ {0} }}", index);
													if(GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, name), out result))
													{
														result = result.Substring(1, result.Length - 1);
														if(result.Length != 0)
														{
															string img, txt;
															img = GetNextItem(ref result);
															txt = GetNextItem(ref result);
															if(img == string.Empty && txt == string.Empty)
																break;
															trea._imageNames.Add(img);
															trea._texts.Add(txt);
														}
													}
													else
													{
														noMoreItems = false;
													}
													++index;
												}
											}
										}
									}
									break;
						// Wait instructions and UIMsgWrite keep ARGS and EXPR as read, quotes
						// included. The _path set in this branch is replaced by SetPath after the
						// switch.
						case TPWaitAI:
						case TPWaitAO:
						case TPWaitDI:
						case TPWaitDO:
						case TPWaitGI:
						case TPWaitGO:
						case TPWaitUntil:
						case UIMsgWrite:
							retVal = new TpWaitxEventArgs(parent);
							if(registerPath != string.Empty)
							{
								TpWaitxEventArgs wait = (TpWaitxEventArgs)retVal;
								retVal._path = path;
								retVal._taskName = GetTaskName(path);
								GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, "ARGS"), out result);
								wait._inputArgs = result;
								GetData(parent._cmdSvr, string.Format(registerPath, DclBase.ControllerUrl, "EXPR"), out result);
								wait._inputExpr = result;
							}
							break;
						// Any other name gets the base args, which have no type-specific answer.
						default:
							retVal = new TpxEventArgs(parent);
							break;
					}
					// These run for every branch after its type-specific reads; SetPath here fixes
					// the final answer prefix and task name.
					retVal._instructionName = instructionName;
					retVal.SetPath(path);
                    retVal._text = tpText;
					retVal._time = time;
					retVal._executionLevel = execLevel;
					if (retVal.Text != string.Empty)
						retVal._text = TaBortDubbelFnuttarna(retVal.Text);
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException("DclTpsEventArgs", "Create", ge);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException("DclTpsEventArgs", "Create", e);
				}
				
				return retVal;
			}

			/// <summary>
			/// Returns the segment after RAPID/ up to the next slash. RAPID/T_ROB1/X and
			/// RAPID/T_ROB1 both give T_ROB1, and a path not starting with RAPID/ gives an empty
			/// name.
			/// </summary>
			internal static string GetTaskName(string path)
			{
				string taskName = string.Empty;
				try
				{
					string taskPath = "RAPID/";
					if (path.StartsWith(taskPath)) 
					{
						taskName = path.Substring(taskPath.Length);
						int slashIndex = taskName.IndexOf("/");
						if (slashIndex != -1)
							taskName = taskName.Substring(0,slashIndex);
					}
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException("TpxEventArgs", "GetTaskName", e);
				}
				return taskName;
			}

            /// <summary>
            /// Takes one quoted item from the front of source and removes it along with a following
            /// comma. For example "\"A\",\"B\"" returns A and leaves "\"B\"". The closing quote is
            /// searched from index 1, so source must start with the opening quote.
            /// </summary>
            private static string GetNextItem(ref string source)
			{
				int index;
				string ret = string.Empty;
				int len = source.Length;
				if (len != 0)
				{
					index = source.IndexOf('"', 1);
					if (index != -1)
					{
						ret = TaBortDubbelFnuttarna(source.Substring(0, index));
						// Three endings: the item was the whole rest, it is followed by a comma
						// that is removed too, or it is followed by another character such as ']',
						// which is left in place.
						if(len == index + 1)
							source = string.Empty;
						else if(source[index + 1] == ',')
							source = source.Remove(0, index + 2);
						else
							source = source.Remove(0, index + 1);

					}
					// After trimming, an unchanged length means nothing was consumed, and the
					// format error is reported.
					source = source.Trim();
					if (len == source.Length)
						ExceptionHelp.GenerateException("DclTpsEventArgs", "GetNextItem", "Unexcpeted Format. Expected format is: ->\"item1\",\"item2\",\"item3\" ...");

				}
				return ret;
			}
			// Attributes
			private string _instructionName;
			private string _text;
			/// <summary>
			/// Full answer prefix from SetPath: controller URL, instruction path and a trailing
			/// slash.
			/// </summary>
			private string _path;

			// Data available to derived classes.
			protected internal Tpx _tpx;
			private string _taskName;
			/// <summary>
			/// Set only for message box, number entry and tune, alpha entry and list view with a
			/// path; the SetAnswer overloads use it to pick Result over TPAnswer.
			/// </summary>
			internal UIDataExt _uiData;
			private ExecutionLevel _executionLevel;

			/// <summary>
			/// For example, RAPID/T_ROB1/X gives task T_ROB1 and _path {url}/RAPID/T_ROB1/X/.
			/// </summary>
			private void SetPath(string path)
			{
				try
				{
					_taskName = GetTaskName(path);
					_path = DclBase.ControllerUrl + @"/" + path + @"/";
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this, "SetPath", e);
				}
			}
		}

		/// <summary>
		/// Args for simulator messages; OnTpxSimEvent fills the fields directly rather than through
		/// a factory.
		/// </summary>
		internal class TpxSimEventArgs : DclEventArgs
		{ 
			internal TpxSimEventArgs(Tpx tpx)
			{
				try
				{
					_tpx = tpx;
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this, "TpxEventArgs", e);
				}
			}
			public string InstructionName
			{
				get {return _instructionName;}
			}
			public string Text
			{
				get {return _text;}
			}
			public string TaskNumber
			{
				get {return _taskNo;}
			}

			/// <summary>
			/// _simPath is the fixed simulator node. _path keeps the message part before ;infop= so
			/// that Respond can send it back.
			/// </summary>
			internal void SetPath(string path)
			{
				try
				{
					_simPath = DclBase.ControllerUrl + SIMURL;
					_path = path;
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this, "SetPath", e);
				}
			}

			/// <summary>
			/// Answer/respond to the instruction from the simulator kernel.
			/// </summary>
			/// <param name="answer">
			/// True (true)/ false (false) for simualtion the TP response.
			/// </param>
			public void Respond(bool answer)
			{
				// For example, path "a=1;b=3" with answer true writes "a=1;b=3;simkey=1" to the
				// Value of the simulator node.
				try
				{
					StringBuilder sb = new StringBuilder(this._path);
					if(answer)
						sb.Append(";simkey=1");
					else
						sb.Append(";simkey=0");
					_tpx._cmdSvr.Set(_simPath, "Value", sb.ToString());
				}
				catch(GeneralException ge)
				{
					if (ge.HResult == (int)ReturnCodeRobAPI.ER_ARGUMENT_OPC_ITEM ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_INDEX_OUT_OF_RANGE ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_NoExecutor ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_OBJECT_NOT_FOUND ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_UnknownPath ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_PathToLong ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_INVALID_ARGUMENT ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_OPCOMMUNICATION ||
						ge.HResult == (int)ReturnCodeRobAPI.ER_CODE_OPDISCONNECT)
					{
						ExceptionHelp.ReThrowException(this, "Respond", ge);
					}
					else
					{
						ExceptionHelp.GenerateException(this, "Respond", ge);
					}
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "Respond", e);
				}
			}

			// Attributes
			internal string _instructionName;
			internal string _text;
			private string _simPath;
			private string _path;
			internal Tpx _tpx;
			internal string _taskNo;
		}

		/// <summary>
		/// Dialog description built by Create. The constructor's defaults (no icon, empty strings,
		/// OK buttons disabled, no button texts) stand for any field the controller did not supply.
		/// </summary>
		internal class UIDataExt
		{
			internal UIDataExt()
			{
				_icon = MessageBoxIcon.None;
				_header = _imageName = _message = string.Empty;
				_buttons = MessageBoxButtons.OK;
				_buttonsEnabled = false;
				_buttonTexts = new string[0];
			}

			public MessageBoxIcon Icon
			{
				get {return _icon;}
			}
			public string Header
			{
				get {return _header;}
			}
			public string ImageName
			{
				get {return _imageName;}
			}
			public string Message
			{
				get {return _message;}
			}
			public MessageBoxButtons Buttons
			{
				get {return _buttons;}
			}
			public bool ButtonsEnabled
			{
				get {return _buttonsEnabled;}
			}
			public string[] ButtonTexts
			{
				get {return _buttonTexts;}
			}
			internal MessageBoxIcon _icon;
			internal string _header;
			internal string _imageName;
			internal string _message;
			internal MessageBoxButtons _buttons;
			internal bool _buttonsEnabled;
			internal string[] _buttonTexts;
		}

		internal class TpReadFKEventArgs : TpxEventArgs
		{
			internal TpReadFKEventArgs(Tpx tpx): base(tpx)
			{
				try
				{
					// Five slots, filled from TPFK1 through TPFK5 in Create.
					_functionKeys = new string[5];
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this, "TpReadFKEventArgs", e); 
				}
			}

			public string[] FunctionKeys
			{
				get {return _functionKeys;}
			}

			/// <summary>
			/// Writes to Result for message boxes, which carry _uiData, and to TPAnswer for a plain
			/// TPReadFK; answer 2 is sent as "2".
			/// </summary>
			public void SetAnswer(int answer)
			{
				try
				{
					SetAnswerEx(_uiData != null ? "Result" : "TPAnswer", answer.ToString());
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException(this, "SetAnswer", ge);
				}				
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "SetAnswer", e);
				}
			}

			/// <summary>
			/// The dialog result is first turned into its index, so Cancel sends 5.
			/// </summary>
			public void SetAnswer(DialogResult res)
			{
				try
				{
					SetAnswer(ParseDialogResult(res));
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException(this, "SetAnswer", ge);
				}				
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "SetAnswer", e);
				}
			}

			internal string[] _functionKeys;
		}

		internal class TpReadNumEventArgs : TpxEventArgs
		{
			internal TpReadNumEventArgs(Tpx tpx) : base(tpx)
			{
				// All limits start at 0 and disabled; Create enables each one only if its node is
				// present and non-empty.
				_initValue = _minValue = _maxValue = 0.0;
				_initValueEnabled = _minValueEnabled = _maxValueEnabled = false;
				_asInteger = false;
			}

			public double InitValue
			{
				get {return _initValue;}
			}
			public double MinValue
			{
				get {return _minValue;}
			}
			public double MaxValue
			{
				get {return _maxValue;}
			}
			public bool InitValueEnabled
			{
				get {return _initValueEnabled;}
			}
			public bool MinValueEnabled
			{
				get {return _minValueEnabled;}
			}
			public bool MaxValueEnabled
			{
				get {return _maxValueEnabled;}
			}
			public bool AsInteger
			{
				get {return _asInteger;}
			}

			/// <summary>
			/// An empty string leaves the value at 0 and marks it disabled; otherwise it is parsed
			/// with the invariant culture, so "12.5" gives 12.5. Min and max follow the same rule.
			/// </summary>
			internal void SetInitValue(string value)
			{
				_initValueEnabled = value != string.Empty;
				if(_initValueEnabled)
					_initValue = double.Parse(value, NumberFormatInfo.InvariantInfo);
			}

			internal void SetMinValue(string value)
			{
				_minValueEnabled = value != string.Empty;
				if(_minValueEnabled)
					_minValue = double.Parse(value, NumberFormatInfo.InvariantInfo);
			}

			internal void SetMaxValue(string value)
			{
				_maxValueEnabled = value != string.Empty;
				if(_maxValueEnabled)
					_maxValue = double.Parse(value, NumberFormatInfo.InvariantInfo);
			}

			/// <summary>
			/// G16 with the invariant culture keeps up to 16 significant digits and a '.'
			/// separator, so 0.1 is sent as "0.1".
			/// </summary>
			public void SetAnswer(double answer)
			{
				try
				{
					SetAnswerEx(_uiData != null ? "Result" : "TPAnswer", answer.ToString("G16", NumberFormatInfo.InvariantInfo));
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException(this, "SetAnswer", ge);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "SetAnswer", e);
				}
			}

			private double _initValue;
			private double _minValue;
			private double _maxValue;
			private bool _initValueEnabled;
			private bool _minValueEnabled;
			private bool _maxValueEnabled;
			internal bool _asInteger;
		}

		internal class TpReadTuneEventArgs : TpReadNumEventArgs
		{
			/// <summary>
			/// Increment defaults to 1 unless Create reads INCREMENT.
			/// </summary>
			internal TpReadTuneEventArgs(Tpx tpx): base(tpx)
			{
				_increment = 1;
			}

			public double Increment
			{
				get {return _increment;}
			}

			internal double _increment;
		}

		/// <summary>
		/// The constants are node names under the instruction path: Create reads them and the
		/// Set*Answer methods write them.
		/// </summary>
		internal class TpUIShowEventArgs : TpxEventArgs
		{
		    #region Constants

            internal const string ASSEMBLY_NAME = "AssemblyName";

		    internal const string TYPE_NAME = "TypeName";
		    internal const string INIT_CMD = "InitCmd";
		    internal const string INSTANCE_ID = "InstanceID";
		    internal const string STATUS = "Status";
		    internal const string NO_CLOSE_BTN = "boolNoCloseBtn";
		    internal const string UI_SHOW_INST_ID = "UIShowInstID";
		    /// <summary>
		    /// Only written, by SetStatusAnswer.
		    /// </summary>
		    private const string CTRL_STATUS = "TPError";
		    
		    #endregion            

            #region Properties

            public string AssemblyPath
            {
                get { return this._assemblyPath; }
            }
            
            public string TypeName
            {
                get { return this._typeName; }
            }

            public bool NoCloseBtn
            {
                get { return this._noCloseBtn; }
            }
            
            #endregion

            #region Fields

            internal string _assemblyPath = string.Empty;
            internal string _typeName = string.Empty;
            internal bool _initCmdPresent = false;
            internal string _initCmd = string.Empty;
            internal bool _instanceIDPresent = false;
            /// <summary>
            /// -1 until Create reads an instance ID.
            /// </summary>
            internal int _instanceID = -1;
            internal bool _statusPresent = false;
            internal int _status;
            internal bool _noCloseBtn = false;
		    
            #endregion

            #region Constructor

            internal TpUIShowEventArgs(Tpx tpx) : base(tpx) {}

            #endregion

            #region Methods

            /// <summary>
            /// Writes the id to UIShowInstID under the instruction path.
            /// </summary>
            public void SetInstanceIDAnswer(int id)
			{
				try
				{
				    SetAnswerEx(UI_SHOW_INST_ID, id.ToString());
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException(this, "SetInstanceIDAnswer", ge);
				}				
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "SetInstanceIDAnswer", e);
				}
			}

		    public void SetStatusAnswer(int status)
			{
				try
				{
						// The status goes to Status only if that node existed when the args were
						// built, while TPError receives it on each call.
						if(this._statusPresent)
							SetAnswerEx(STATUS, status.ToString()); // UIShow Class.
						SetAnswerEx(CTRL_STATUS, status.ToString()); // External Class.
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException(this, "SetStatusAnswer", ge);
				}				
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "SetStatusAnswer", e);
				}
			}

		    /// <summary>
		    /// Returns false with an empty command when INIT_CMD could not be read.
		    /// </summary>
		    public bool GetInitCmd(out string initCmd)
			{
				initCmd = string.Empty;
				try
				{
				    if (this._initCmdPresent)
					{
						initCmd = this._initCmd;
						return true;
					}
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException(this, "GetInitCmd", ge);
				}				
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "GetInitCmd", e);
				}
				return false;
			}

		    /// <summary>
		    /// Returns false and -1 when INSTANCE_ID could not be read.
		    /// </summary>
		    public bool GetInstanceID(out int instanceID)
			{
				instanceID = -1;
				try
				{
				    if (this._instanceIDPresent)
					{
						instanceID = this._instanceID;
						return true;
					}
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException(this, "GetInstanceID", ge);
				}				
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "GetInstanceID", e);
				}
				return false;
			}

		    /// <summary>
		    /// Returns false and 0 when the Status node could not be read.
		    /// </summary>
		    public bool GetStatus(out int status)
			{
				status = 0;
				try
				{
				    if (this._statusPresent)
					{
						status = this._status;
						return true;
					}
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException(this, "GetStatus", ge);
				}				
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "GetStatus", e);
				}
				return false;
			}

            #endregion
		}

		internal class TpReadStrEventArgs : TpxEventArgs
		{
			/// <summary>
			/// The initial string starts empty and is set from INITSTRING in Create.
			/// </summary>
			internal TpReadStrEventArgs(Tpx tpx): base(tpx) {_initString = string.Empty;}

			public string InitString
			{
				get {return _initString;}
			}

			/// <summary>
			/// String answers go to Result whether or not dialog data was read.
			/// </summary>
			public void SetAnswer(string answer)
			{
				try
				{
					SetAnswerEx("Result", answer);
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException(this, "SetAnswer", ge);
				}				
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "SetAnswer", e);
				}
			}

			internal string _initString;
		}

		/// <summary>
		/// Texts and ImageNames are parallel lists, filled in pairs by Create; DefaultIndex stays 0
		/// unless DEFAULTINDEX was read.
		/// </summary>
		internal class TpReadListEventArgs : TpxEventArgs
		{
			internal TpReadListEventArgs(Tpx tpx) : base(tpx)
			{
				try
				{
					_texts = new ArrayList();
					_imageNames = new ArrayList();
					_defaultIndex = 0;
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this, "TpReadListEventArgs", e); 
				}
			}

			public ArrayList Texts
			{
				get {return _texts;}
			}

			public ArrayList ImageNames
			{
				get {return _imageNames;}
			}

			public int DefaultIndex
			{
				get {return _defaultIndex;}
			}

			/// <summary>
			/// Writes the selected item to ResultIndex on each call; the button goes to Result only
			/// when it is zero or more, so (2, -1) sends only 2. A GeneralException from the button
			/// write goes to HandleException.
			/// </summary>
			public void SetAnswer(int item, int button)
			{
				try
				{
					SetAnswerEx("ResultIndex", item.ToString());
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException(this, "SetAnswer", ge);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "SetAnswer", e);
				}
				if(button > -1)
				{
					try
					{
						SetAnswerEx("Result", button.ToString());
					}
					catch(GeneralException ge)
					{
						ExceptionHelp.HandleException(this, "SetAnswer", ge);
					}
					catch (Exception e)
					{
						ExceptionHelp.GenerateException(this, "SetAnswer", e);
					}
				}
			}

			/// <summary>
			/// ParseDialogResult gives 0 for results it does not list, so a None result still
			/// writes Result as 0.
			/// </summary>
			public void SetAnswer(int item, DialogResult res)
			{
				try
				{
					SetAnswer(item, ParseDialogResult(res));
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.ReThrowException(this, "SetAnswer", ge);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "Respond", e);
				}
			}
			internal ArrayList _texts;
			internal ArrayList _imageNames;
			internal int _defaultIndex;
		}

		/// <summary>
		/// Holds the raw ARGS and EXPR strings of a wait instruction, read only when a path is
		/// present.
		/// </summary>
		internal class TpWaitxEventArgs : TpxEventArgs
		{
			internal TpWaitxEventArgs(Tpx tpx): base(tpx)
			{
				_inputExpr = string.Empty;
				_inputArgs = string.Empty;
			}

			public string InputExpr
			{
				get {return _inputExpr;}
			}

			public string InputArgs
			{
				get {return _inputArgs;}
			}

			internal string _inputExpr;
			internal string _inputArgs;
		}
		#endregion
		
		#region Private members
		/// <summary>
		/// Created in the constructor and nulled by Dispose; the event accessors use it to
		/// subscribe and unsubscribe.
		/// </summary>
		internal EventServer	_eServer = null;
		/// <summary>
		/// Passed by ref to Subscribe on the first TpxEvent add and given to Unsubscribe on the
		/// last remove.
		/// </summary>
		internal DataSubscription _dSub;
		/// <summary>
		/// Simulator counterpart of _dSub, managed by the TpxSimEvent accessors.
		/// </summary>
		internal DataSubscription _dSubSim;
		/// <summary>
		/// Shared by every args object created by this instance for reads in Create and for answer
		/// writes.
		/// </summary>
		private CmdServer		_cmdSvr = null;
		/// <summary>
		/// Backing delegate for TpxEvent; null means no subscription should be active.
		/// </summary>
		private TpxEventHandler _tpxEvent = null;
		/// <summary>
		/// Backing delegate for TpxSimEvent; null means no simulator subscription should be active.
		/// </summary>
		private	TpxSimEventHandler _tpxSimEvent = null;
		#endregion

	}
}
