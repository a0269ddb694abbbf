// The stand-in controller is one per process, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Dcl.Tests
{
	using System;
	using System.Collections;
	using Xunit;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.Dcl.Internal;
	using DRAVEVIO.Robotics.Dcl.Rapid;

	public class TpxTests : IDisposable
	{
		private const string Module = "RAPID/T_ROB1/MainModule";

		public TpxTests()
		{
			// Each test has a controller URL of its own, so it sees no item of another test.
			DclBase.ControllerUrl = "/" + Guid.NewGuid().ToString("N");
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
			Controller.Write(DclBase.ControllerUrl + "/DHROOT/TPInstruction", "Value", message);
			return (Tpx.TpxEventArgs)_received[_received.Count - 1];
		}

		[Fact]
		public void TPWrite()
		{
			Tpx.TpxEventArgs args = Send("TPWrite,Cycle,RAPID/T_ROB1/MainModule,\"Cycle started\"");

			Assert.Equal(Tpx.TPWrite, args.InstructionName);
			Assert.Equal("Cycle started", args.Text);
			Assert.Equal("T_ROB1", args.TaskName);
		}

		private Tpx _tpx;
		private ArrayList _received = new ArrayList();
	}
}
