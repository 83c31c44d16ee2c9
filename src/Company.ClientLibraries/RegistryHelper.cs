using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Win32;

namespace Company.ClientLibraries
{
	/// <summary>
	/// Settings kept under root\Software\Company\ClientLibraries\section\subSection.
	/// </summary>
	public class RegistryHelper : IDisposable
	{
		private const string BaseKey = @"Software\Company\ClientLibraries";

		private RegistryKey key;

		/// <summary>
		/// Opens the key; a writable one is created when missing, a read-only one that is missing
		/// gives every value's default.
		/// </summary>
		public RegistryHelper( RegistryKey root, string section, string subSection, bool writable )
		{
			string path = BaseKey + @"\" + section + @"\" + subSection;

			if( writable )
				key = root.CreateSubKey( path );
			else
				key = root.OpenSubKey( path, false );
		}

		public void SetValue( string name, string value )
		{
			key.SetValue( name, value );
		}

		public string GetStringValue( string name, string defaultValue )
		{
			if( key == null )
				return defaultValue;

			return Convert.ToString( key.GetValue( name, defaultValue ) );
		}

		/// <summary>
		/// Stores the window's position.
		/// </summary>
		public void SaveForm( Form form )
		{
			SetValue( "Left", form.Left.ToString() );
			SetValue( "Top", form.Top.ToString() );
		}

		/// <summary>
		/// Moves the window back to its stored position, if one is stored, in place of its start
		/// position.
		/// </summary>
		public void LoadForm( Form form )
		{
			string left = GetStringValue( "Left", null );
			string top = GetStringValue( "Top", null );

			if( left != null && top != null )
			{
				form.StartPosition = FormStartPosition.Manual;
				form.Location = new Point( int.Parse( left ), int.Parse( top ) );
			}
		}

		public void Dispose()
		{
			if( key != null )
				key.Close();
		}
	}
}
