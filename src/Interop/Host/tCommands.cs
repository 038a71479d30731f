/*
 * Service command codes passed to IServiceControl.BeginCommand.
 */
namespace Interop.Host
{
	public enum tCommands : uint
	{
		/// <summary>
		/// Lies outside the sequential 0–5 range of real commands.
		/// </summary>
		cInvalid = 0xffff,
		cInitialize = 0,
		cStart = 1,
		cStop = 2,
		cPause = 3,
		cTerminate = 4,
		cNoop = 5,
	}
}
