namespace DRAVEVIO.Robotics.Dcl
{
	using System;

	public class DclBase
	{
		/// <summary>
		/// The prefix of every controller path that is built: subscriptions, settings and answers.
		/// </summary>
		public static string ControllerUrl
		{
			get {return _controllerUrl;}
			set {_controllerUrl = value;}
		}

		private static string _controllerUrl = string.Empty;
	}
}
