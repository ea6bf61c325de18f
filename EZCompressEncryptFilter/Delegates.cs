/*
 * Callback signatures the filters raise for error and information messages.
 */
namespace EZCompressEncryptFilter
{
	using System;

	public delegate void LogError(string message, Exception exception);
	public delegate void LogInfo(string message);
}
