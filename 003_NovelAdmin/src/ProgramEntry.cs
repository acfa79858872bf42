/*
 * Entry point that starts the Windows Forms application on a single-threaded apartment thread.
 */
using System;

internal class ProgramEntry
{
	[STAThread]
	private static void Main()
	{
		AppBootstrap.Start();
	}
}
