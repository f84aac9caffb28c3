/*
 * Trace listener that ignores Write and calls Debugger.Break on each WriteLine.
 */
using System.Diagnostics;

public class DebugTraceListener : TraceListener
{
	public override void Write(string message)
	{
	}

	public override void WriteLine(string message)
	{
		Debugger.Break();
	}
}
