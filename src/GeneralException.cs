namespace DRAVEVIO.Robotics.Dcl
{
	using System;

	/// <summary>
	/// Error codes of the controller, carried as the HResult of a GeneralException.
	/// </summary>
	public enum ReturnCodeRobAPI
	{
		ER_CODE_NotExist = 1,
		ER_CODE_UnknownPath,
		ER_CODE_UnknownName,
		ER_CODE_NoExecutor,
		ER_OBJECT_NOT_FOUND,
		ER_CODE_OPCOMMUNICATION,
		ER_CODE_OPDISCONNECT,
		ER_INDEX_OUT_OF_RANGE,
		ER_ARGUMENT_OPC_ITEM,
		ER_CODE_PathToLong,
		ER_INVALID_ARGUMENT
	}

	/// <summary>
	/// A controller error.
	/// </summary>
	public class GeneralException : Exception
	{
		public GeneralException(ReturnCodeRobAPI code, string message) : base(message)
		{
			HResult = (int)code;
		}

		public GeneralException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
