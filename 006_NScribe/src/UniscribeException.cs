/*
 * An exception whose HResult carries the Uniscribe error code.
 */
using System;

namespace NScribe
{
	public class UniscribeException : Exception
	{
		public UniscribeException(ErrorCode code, string message) : base(message)
		{
			HResult = (int)code;
		}
	}
}
