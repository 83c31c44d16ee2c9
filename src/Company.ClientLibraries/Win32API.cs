using System;
using System.Runtime.InteropServices;

namespace Company.ClientLibraries
{
	/// <summary>
	/// Calls into the Windows user interface. Windows only.
	/// </summary>
	public class Win32API
	{
		[DllImport( "user32.dll" )]
		public static extern bool SetForegroundWindow( uint hWnd );

		[DllImport( "user32.dll" )]
		public static extern bool ShowWindow( uint hWnd, int nCmdShow );

		/// <summary>
		/// Finds a top-level window, hidden or shown, by its class or title.
		/// </summary>
		[DllImport( "user32.dll" )]
		public static extern uint FindWindow( string lpClassName, string lpWindowName );
	}
}
