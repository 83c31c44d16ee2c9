using System;

using Microsoft.Win32;

namespace Company.ClientLibraries
{
	/// <summary>
	/// Rules of the installed edition.
	/// </summary>
	public class GlobalRules
	{
		/// <summary>
		/// True for the multi-user edition, whose application server is managed beside the
		/// database services. Read from the Setup\Edition key's MultiUser value; a missing value
		/// means multi-user, the edition the designer's defaults point at.
		/// </summary>
		public static bool IsMultiUser
		{
			get
			{
				using( RegistryHelper rh = new RegistryHelper( Registry.LocalMachine, "Setup", 
					"Edition", false ) )
				{
					return !string.Equals( rh.GetStringValue( "MultiUser", bool.TrueString ), 
						bool.FalseString, StringComparison.OrdinalIgnoreCase );
				}
			}
		}

		/// <summary>
		/// True while the copy runs as a trial. This build checks no licence, so it is always a
		/// trial.
		/// </summary>
		public static bool IsTrial
		{
			get { return true; }
		}
	}
}
