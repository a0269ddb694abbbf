namespace DRAVEVIO.Robotics.Dcl
{
	using System;

	public class DclEventArgs : EventArgs
	{
		// The time the controller sent the event.
		internal DateTime _time;
	}
}
