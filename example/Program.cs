/*
 * Runs one teach pendant exchange in a single process: Main sets the controller URL, adds OnTpx to
 * a new Tpx, then writes instructions as a RAPID program would. Controller.Write calls subscribers
 * synchronously, so OnTpx prints and answers inside each write, before Main reads TPAnswer back.
 */
namespace DRAVEVIO.Robotics.Dcl.Example
{
	using System;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.Dcl.Internal;
	using DRAVEVIO.Robotics.Dcl.Rapid;

	internal class Program
	{
		private const string Module = "/RAPID/T_ROB1/MainModule/";

		private static void OnTpx(object sender, Tpx.TpxEventArgs args)
		{
			if(args == Tpx.TpxEventArgs.Empty)
				return; // raised once when the handler is added
			Console.WriteLine("{0}: {1}", args.InstructionName, args.Text);
			Tpx.TpReadFKEventArgs fk = args as Tpx.TpReadFKEventArgs;
			if(fk == null)
				return;
			for(int i = 0; i < fk.FunctionKeys.Length; ++i)
			{
				if(fk.FunctionKeys[i] != string.Empty)
					Console.WriteLine("  key {0}: {1}", i + 1, fk.FunctionKeys[i]);
			}
			Console.Write("Key number: ");
			// A non-numeric entry makes int.Parse throw out of the handler and back through the
			// Controller.Write call in Main.
			fk.SetAnswer(int.Parse(Console.ReadLine()));
		}

		private static void Main()
		{
			DclBase.ControllerUrl = "/Controller1";
			Tpx tpx = new Tpx();
			tpx.TpxEvent += new Tpx.TpxEventHandler(OnTpx);

			// As the controller: a running RAPID program sends a TPWrite, then a TPReadFK.
			string instruction = DclBase.ControllerUrl + "/DHROOT/TPInstruction";
			Controller.Write(instruction, "Value", "TPWrite,Cycle,RAPID/T_ROB1/MainModule,\"Cycle started\"");
			// Key texts go in before the TPReadFK that uses them; the slashes of Module give the
			// path ControllerUrl/RAPID/T_ROB1/MainModule/TPFK1.
			Controller.Write(DclBase.ControllerUrl + Module + "TPFK1", "Value", "\"Continue\"");
			Controller.Write(DclBase.ControllerUrl + Module + "TPFK2", "Value", "\"Stop\"");
			Controller.Write(instruction, "Value", "TPReadFK,Next,RAPID/T_ROB1/MainModule,\"Go on?\"");

			string answer;
			CmdServer.CreateCmdServer().Get(DclBase.ControllerUrl + Module + "TPAnswer", "ValueTPx", null, out answer);
			Console.WriteLine("The controller received: {0}", answer);
			tpx.Dispose();
		}
	}
}
