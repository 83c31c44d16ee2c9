using System;
using System.Windows.Forms;

namespace Company.ClientLibraries
{
	/// <summary>
	/// Message boxes captioned with the program's name.
	/// </summary>
	public class ErrorHelper
	{
		/// <summary>
		/// Asks a Yes/No question and returns the answer.
		/// </summary>
		public static DialogResult QuestionMessageYesNo( string message )
		{
			return MessageBox.Show( message, Application.ProductName, MessageBoxButtons.YesNo, 
				MessageBoxIcon.Question );
		}

		/// <summary>
		/// Shows a warning.
		/// </summary>
		public static void WarningMessage( string message )
		{
			MessageBox.Show( message, Application.ProductName, MessageBoxButtons.OK, 
				MessageBoxIcon.Warning );
		}

		/// <summary>
		/// Shows the message of an exception as an error.
		/// </summary>
		public static void ProcessError( Exception ex )
		{
			MessageBox.Show( ex.Message, Application.ProductName, MessageBoxButtons.OK, 
				MessageBoxIcon.Error );
		}
	}
}
