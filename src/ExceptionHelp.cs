namespace DRAVEVIO.Robotics.Dcl
{
	using System;

	/// <summary>
	/// Raises the library's errors. A source is the object that failed or a class name.
	/// </summary>
	internal class ExceptionHelp
	{
		private ExceptionHelp() {}

		internal static void ReThrowException(object source, string method, GeneralException ge)
		{
			throw ge;
		}

		internal static void HandleException(object source, string method, GeneralException ge)
		{
			ReThrowException(source, method, ge);
		}

		internal static void GenerateException(object source, string method, Exception e)
		{
			string name = source as string;
			if(name == null)
				name = source.GetType().Name;
			throw new GeneralException(string.Format("{0}.{1}: {2}", name, method, e.Message), e);
		}

		internal static void GenerateException(string source, string method, string message)
		{
			throw new GeneralException(message, null);
		}
	}
}
