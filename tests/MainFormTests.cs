/*
 * Runs MainForm for real on the Windows Forms message loop, with services kept as status files
 * under SCM_ROOT and settings in a registry under a temporary folder. Each test gets a new
 * instance, whose constructor resets settings and service files before the test calls Open.
 * Private controls and handlers are reached by reflection, so handlers run at once instead of
 * waiting for the form's timer. Modal boxes are answered by timers, and the texts of each box
 * answered are kept so tests can check what it said.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.Win32;

using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace QuickBusinessManagerServer.Tests
{
	/// <summary>
	/// Drives the real MainForm against the service stand-in, each test with the three services
	/// Running on this computer and no saved settings.
	/// </summary>
	public class MainFormTests : IDisposable
	{
		private const string QBM = "QuickBusinessManagerServer";
		private const string SQL = "MSSQL$SQLEXPRESS";
		private const string Agent = "SQLAgent$SQLEXPRESS";

		/// <summary>
		/// Static, so every test in the run shares one unique folder; each test rewrites only its
		/// own files in it.
		/// </summary>
		private static readonly string Root = Path.Combine( Path.GetTempPath(), "qbm-tests-" + 
			Guid.NewGuid().ToString( "N" ) );

		private readonly string machine = Path.Combine( Root, Environment.MachineName );
		private readonly List<string> answered = new List<string>();
		private readonly List<Timer> timers = new List<Timer>();
		private MainForm form;

		static MainFormTests()
		{
			// Set before any MainForm exists: the ServiceController reads SCM_ROOT on every status
			// read or write, so it must point here first.
			Environment.SetEnvironmentVariable( "SCM_ROOT", Root );
			Environment.SetEnvironmentVariable( "MONO_REGISTRY_PATH", Path.Combine( Root, "registry" ) );
		}

		public MainFormTests()
		{
			// Passing false means a missing key is not an error, so the first test also starts
			// clean.
			Registry.LocalMachine.DeleteSubKeyTree( @"Software\Company", false );
			// The folder is named for this computer, matching the server name the form shows at
			// start.
			Directory.CreateDirectory( machine );

			foreach( string service in new string[] { QBM, SQL, Agent } )
				SetStatus( service, "Running" );
		}

		/// <summary>
		/// Disposes every timer, so an Answer timer never fired in one test cannot click a box in
		/// the next.
		/// </summary>
		public void Dispose()
		{
			foreach( Timer timer in timers )
				timer.Dispose();

			if( form != null )
				form.Dispose();
		}

		/// <summary>
		/// Writes the enum name that the controller parses; StatusOf reads back the name a Start or
		/// Stop wrote.
		/// </summary>
		private void SetStatus( string service, string status )
		{
			File.WriteAllText( Path.Combine( machine, service ), status );
		}

		private string StatusOf( string service )
		{
			return File.ReadAllText( Path.Combine( machine, service ) );
		}

		/// <summary>
		/// bool.ToString gives "True" or "False", which GlobalRules compares to bool.FalseString
		/// ignoring case.
		/// </summary>
		private void Open( bool multiUser )
		{
			Registry.LocalMachine.CreateSubKey( @"Software\Company\ClientLibraries\Setup\Edition" )
				.SetValue( "MultiUser", multiUser.ToString() );

			form = new MainForm();
			form.Show();
		}

		/// <summary>
		/// Reads a private instance field of the form by name; a wrong name fails because GetField
		/// returns null.
		/// </summary>
		private T Field<T>( string name )
		{
			return (T) typeof( MainForm ).GetField( name, BindingFlags.NonPublic | 
				BindingFlags.Instance ).GetValue( form );
		}

		/// <summary>
		/// Calls a private handler with the form as sender, as the event would.
		/// </summary>
		private void Raise( string handler )
		{
			typeof( MainForm ).GetMethod( handler, BindingFlags.NonPublic | BindingFlags.Instance )
				.Invoke( form, new object[] { form, EventArgs.Empty } );
		}

		private string Status
		{
			get { return Field<Label>( "labelStatus" ).Text; }
		}

		/// <summary>
		/// The status line for a service of this computer.
		/// </summary>
		private static string Line( string status, string service )
		{
			// For Running and the application server on host PC1 this gives "Running - \\PC1 -
			// QuickBusinessManagerServer".
			return status + @" - \\" + Environment.MachineName + " - " + service;
		}

		/// <summary>
		/// Setting SelectedIndex raises the combo box's change event, so the form's handler runs.
		/// </summary>
		private void Select( int index )
		{
			Field<ComboBox>( "comboBoxServices" ).SelectedIndex = index;
		}

		/// <summary>
		/// Answers the next modal box the way a user would: a timer, which runs inside the box's
		/// modal loop, clicks its button with the given text and notes the box's texts.
		/// </summary>
		private void Answer( string button )
		{
			// Must be armed before the action that opens the box, because that action blocks until
			// the box closes.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach( Form box in Application.OpenForms )
				{
					// Skips the main window, which is not modal.
					if( !box.Modal )
						continue;

					// Title and control texts joined by "|"; the About box puts its trial label
					// here.
					string texts = box.Text;
					foreach( Control control in box.Controls )
						texts += "|" + control.Text;

					foreach( Control control in box.Controls )
					{
						// Removes mnemonic ampersands, so "&Yes" matches "Yes".
						if( control is Button && control.Text.Replace( "&", "" ) == button )
						{
							// Stopped before clicking, so each Answer records and clicks at most
							// one box; with no matching box it keeps ticking until Dispose.
							timer.Stop();
							answered.Add( texts );
							((Button) control).PerformClick();
							return;
						}
					}
				}
			};
			timers.Add( timer );
			timer.Start();
		}

		/// <summary>
		/// Multi-user lists the application server before the database services; single-user lists
		/// only the database services.
		/// </summary>
		[Theory]
		[InlineData( true, new string[] { QBM, SQL, Agent }, QBM )]
		[InlineData( false, new string[] { SQL, Agent }, SQL )]
		public void StartListsTheEditionsServicesAndShowsTheFirstStatus( bool multiUser, 
			string[] services, string first )
		{
			Open( multiUser );

			ComboBox combo = Field<ComboBox>( "comboBoxServices" );
			Assert.Equal( services, combo.Items.Cast<string>() );
			Assert.Equal( Environment.MachineName, Field<TextBox>( "textBoxServer" ).Text );
			Assert.Equal( Line( "Running", first ), Status );
			Assert.True( Field<Button>( "buttonStop" ).Enabled );
			Assert.False( Field<Button>( "buttonStart" ).Enabled );
		}

		[Fact]
		public void ChoosingAServicePointsTheControllerAtIt()
		{
			Open( true );
			// Changed after Open, so only the switch to SQL reads the Stopped status.
			SetStatus( SQL, "Stopped" );

			Select( 1 );
			Assert.Equal( SQL, Field<System.ServiceProcess.ServiceController>( "serviceController" ).ServiceName );
			// The port box shows only for the application server, index 0.
			Assert.False( Field<TextBox>( "textBoxPort" ).Visible );
			Assert.Equal( Line( "Stoped", SQL ), Status );

			Select( 2 );
			Assert.Equal( Line( "Running", Agent ), Status );

			Select( 0 );
			Assert.True( Field<TextBox>( "textBoxPort" ).Visible );
			Assert.Equal( Line( "Running", QBM ), Status );
		}

		[Fact]
		public void ATypedServerIsWatchedAnUnknownOneIsNotConnectedAndAnEmptyOneIsThisComputer()
		{
			Open( true );
			TextBox server = Field<TextBox>( "textBoxServer" );

			string fullName = "server01.corp.example.com";
			// A folder for another computer makes that name reachable.
			Directory.CreateDirectory( Path.Combine( Root, fullName ) );
			File.WriteAllText( Path.Combine( Root, fullName, QBM ), "Running" );
			server.Text = fullName;
			Raise( "timer1_Tick" );

			Assert.Equal( @"Running - \\" + fullName + " - " + QBM, Status );
			Assert.True( Field<Button>( "buttonStop" ).Enabled );

			server.Text = "nowhere";
			// No folder for "nowhere", so reading its status fails and the form shows it as not
			// connected.
			Raise( "timer1_Tick" );

			Assert.Equal( @"Not connected - \\nowhere - " + QBM, Status );
			Assert.False( Field<Button>( "buttonStop" ).Enabled );
			Assert.False( Field<MenuItem>( "menuItemStop" ).Enabled );
			Assert.False( Field<MenuItem>( "menuItemStart" ).Enabled );

			server.Text = "";
			// Validating an empty name puts this computer's name back.
			Raise( "textBoxServer_Validated" );
			Raise( "timer1_Tick" );

			Assert.Equal( Environment.MachineName, server.Text );
			Assert.Equal( Line( "Running", QBM ), Status );
		}

		/// <summary>
		/// The valid port is kept; each rejected one gives one warning and reads back as 8050.
		/// </summary>
		[Theory]
		[InlineData( "9000", "9000", 0 )]
		[InlineData( "80", "8050", 1 )]
		[InlineData( "port", "8050", 1 )]
		public void APortInRangeIsSavedAndOthersAreWarnedAbout( string typed, string readBack, 
			int warnings )
		{
			Open( true );
			TextBox port = Field<TextBox>( "textBoxPort" );

			// Armed even when no warning comes; the unused timer is disposed with the test.
			Answer( "OK" );
			port.Text = typed;
			Raise( "textBoxPort_Validated" );
			Assert.Equal( warnings, answered.Count );

			Select( 1 );
			// Leaving and coming back makes the form show the port again, so the value read is the
			// one it kept.
			Select( 0 );
			Assert.Equal( readBack, port.Text );
		}

		[Fact]
		public void StartStartsAStoppedServiceAndContinuesAPausedOne()
		{
			// Set before Open, so the form starts with the service stopped.
			SetStatus( QBM, "Stopped" );
			Open( true );

			Field<Button>( "buttonStart" ).PerformClick();

			Assert.Equal( "Running", StatusOf( QBM ) );
			Assert.Equal( Line( "Running", QBM ), Status );
			Assert.False( Field<Button>( "buttonStart" ).Enabled );
			Assert.Same( Field<NotifyIcon>( "notifyIconPlay" ).Icon, form.Icon );

			SetStatus( QBM, "Paused" );
			Raise( "timer1_Tick" );
			Assert.Equal( "Continue", Field<Button>( "buttonStart" ).Text );

			// With the service paused, Start continues it; the controller accepts that only from
			// Paused.
			Field<MenuItem>( "menuItemStart" ).PerformClick();
			Assert.Equal( "Running", StatusOf( QBM ) );
		}

		[Fact]
		public void StopStopsTheServiceOnlyWhenTheAnswerIsYes()
		{
			Open( true );

			// No must leave the file untouched.
			Answer( "No" );
			Field<MenuItem>( "menuItemStop" ).PerformClick();
			Assert.Equal( "Running", StatusOf( QBM ) );

			Answer( "Yes" );
			Field<Button>( "buttonStop" ).PerformClick();
			Assert.Equal( "Stopped", StatusOf( QBM ) );
			Assert.Equal( Line( "Stoped", QBM ), Status );
			Assert.True( Field<Button>( "buttonStart" ).Enabled );
		}

		[Theory]
		[InlineData( "StartPending", "Starting" )]
		[InlineData( "StopPending", "Stopping" )]
		[InlineData( "Paused", "Paused" )]
		public void TheTimerShowsAStatusChangedOutside( string status, string shown )
		{
			// Changes made outside the form appear at the next tick.
			Open( true );

			SetStatus( QBM, status );
			Raise( "timer1_Tick" );

			Assert.Equal( Line( shown, QBM ), Status );
		}

		[Fact]
		public void TheTrayShowsTheHiddenWindow()
		{
			Open( true );

			form.Hide();
			Field<MenuItem>( "menuItemOpen" ).PerformClick();
			Assert.True( form.Visible );

			form.Hide();
			Raise( "notifyIconPlay_DoubleClick" );
			Assert.True( form.Visible );
		}

		[Fact]
		public void AboutSaysTheCopyIsATrial()
		{
			Open( true );

			Answer( "OK" );
			Field<MenuItem>( "menuItemAbout" ).PerformClick();

			// Exactly one box is answered, and its texts include the trial notice.
			Assert.Contains( "trial", Assert.Single( answered ) );
		}

		[Fact]
		public void ClosingTheActiveWindowHidesItAndSaves()
		{
			Open( true );
			form.Location = new Point( 40, 30 );
			// Makes the window the active one before Close.
			Raise( "MainForm_Activated" );

			form.Close();

			// Closing only hides the window; it is not disposed, and its left edge is stored under
			// the service's options key.
			Assert.False( form.IsDisposed );
			Assert.False( form.Visible );
			Assert.Equal( "40", Registry.LocalMachine.OpenSubKey( @"Software\Company\ClientLibraries\Options\" + 
				QBM ).GetValue( "Left" ) );
		}

		[Fact]
		public void ExitFromTheTrayEndsTheProgram()
		{
			// Uses Application.Run so that Exit must end a real message loop.
			form = new MainForm();
			form.Shown += delegate
			{
				Raise( "MainForm_Activated" );
				Field<MenuItem>( "menuItemExit" ).PerformClick();
			};

			bool ended = true;
			Timer watchdog = new Timer();
			watchdog.Interval = 5000;
			// After five seconds, marks the test failed and disposes the form, which ends
			// Application.Run.
			watchdog.Tick += delegate { ended = false; form.Dispose(); };
			timers.Add( watchdog );
			watchdog.Start();

			Application.Run( form );

			Assert.True( ended );

			// Both tray icons must be hidden once the program ends.
			Assert.False( Field<NotifyIcon>( "notifyIconPlay" ).Visible );
			Assert.False( Field<NotifyIcon>( "notifyIconStop" ).Visible );
		}

		[Fact]
		public void SettingsAreRestoredForTheApplicationServer()
		{
			Open( true );
			form.Location = new Point( 50, 60 );
			Field<TextBox>( "textBoxServer" ).Text = "otherhost";
			Field<TextBox>( "textBoxPort" ).Text = "9100";
			// Validating the port makes the form keep it before the first window is disposed.
			Raise( "textBoxPort_Validated" );
			form.Dispose();

			// A second window for the same service restores its position, server name and port.
			Open( true );

			Assert.Equal( new Point( 50, 60 ), form.Location );
			Assert.Equal( "otherhost", Field<TextBox>( "textBoxServer" ).Text );
			Assert.Equal( "9100", Field<TextBox>( "textBoxPort" ).Text );
		}
	}
}
