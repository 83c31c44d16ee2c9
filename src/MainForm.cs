/*
 * Shows a small dialog and a tray icon for watching and controlling one of two or three Windows
 * services on a chosen machine. Main brings forward a copy that is already running, Load fills the
 * service list, and selecting an entry points the shared ServiceController at that service and
 * machine. A three-second timer refreshes that controller, and SetStates redraws buttons, menu
 * items, status label and the one visible tray icon from its status. Start, Stop and Pause send a
 * request, then block the UI thread for up to two minutes waiting for the new status. Server and
 * port settings are stored per service name under the local machine registry hive.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;

using Microsoft.Win32;

using Company.ClientLibraries;

namespace QuickBusinessManagerServer
{
	/// <summary>
	/// Main window and tray icons of the service manager.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Lets the first Activated event fill in the status at once instead of waiting up to three
		/// seconds for the timer's first tick.
		/// </summary>
		private bool isFirstTimeActivated = true;
		/// <summary>
		/// True while the form is the active window; Closing hides the form instead of ending the
		/// program only while this is set.
		/// </summary>
		private bool isActivated = false;

		/// <summary>
		/// Names offered in the combo box; the selected name is also passed to RegistryHelper to
		/// choose where that service's settings are stored.
		/// </summary>
		private string QBMServiceName = "QuickBusinessManagerServer";
		private string SQLServiceName = "MSSQL$SQLEXPRESS";
		private string SQLAgentName = "SQLAgent$SQLEXPRESS";

		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItemOpen;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItemStop;
		private System.Windows.Forms.MenuItem menuItemStart;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItemExit;
		private System.Windows.Forms.MenuItem menuItemAbout;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.NotifyIcon notifyIconPlay;
		private System.Windows.Forms.NotifyIcon notifyIconStop;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxPort;
		private System.Windows.Forms.Button buttonStart;
		private System.Windows.Forms.Button buttonStop;
		private System.Windows.Forms.Label labelStatus;
		private System.ServiceProcess.ServiceController serviceController;
		private System.Windows.Forms.ComboBox comboBoxServices;
		private System.Windows.Forms.NotifyIcon notifyIconPause;
		private System.Windows.Forms.Label labelPort;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.TextBox textBoxServer;
		private System.Windows.Forms.Label label2;
		private System.ComponentModel.IContainer components;

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.notifyIconPlay = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItemOpen = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItemStop = new System.Windows.Forms.MenuItem();
			this.menuItemStart = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItemAbout = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.notifyIconStop = new System.Windows.Forms.NotifyIcon(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxPort = new System.Windows.Forms.TextBox();
			this.labelPort = new System.Windows.Forms.Label();
			this.buttonStart = new System.Windows.Forms.Button();
			this.buttonStop = new System.Windows.Forms.Button();
			this.labelStatus = new System.Windows.Forms.Label();
			this.serviceController = new System.ServiceProcess.ServiceController();
			this.comboBoxServices = new System.Windows.Forms.ComboBox();
			this.notifyIconPause = new System.Windows.Forms.NotifyIcon(this.components);
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.textBoxServer = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// notifyIconPlay
			// 
			this.notifyIconPlay.ContextMenu = this.contextMenu1;
			this.notifyIconPlay.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIconPlay.Icon")));
			this.notifyIconPlay.Text = "Running - Quick Business Manager Server";
			this.notifyIconPlay.MouseMove += new System.Windows.Forms.MouseEventHandler(this.notifyIconPlay_MouseMove);
			this.notifyIconPlay.DoubleClick += new System.EventHandler(this.notifyIconPlay_DoubleClick);
			this.notifyIconPlay.MouseDown += new System.Windows.Forms.MouseEventHandler(this.notifyIconPlay_MouseDown);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemOpen,
																						 this.menuItem1,
																						 this.menuItemStop,
																						 this.menuItemStart,
																						 this.menuItem6,
																						 this.menuItemAbout,
																						 this.menuItem2,
																						 this.menuItemExit});
			// 
			// menuItemOpen
			// 
			this.menuItemOpen.Index = 0;
			this.menuItemOpen.Text = "Open QuickBusinessManagerServiceManager";
			this.menuItemOpen.Click += new System.EventHandler(this.menuItemOpen_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.Text = "-";
			// 
			// menuItemStop
			// 
			this.menuItemStop.Enabled = false;
			this.menuItemStop.Index = 2;
			this.menuItemStop.Text = "Stop";
			this.menuItemStop.Click += new System.EventHandler(this.menuItemStop_Click);
			// 
			// menuItemStart
			// 
			this.menuItemStart.Enabled = false;
			this.menuItemStart.Index = 3;
			this.menuItemStart.Text = "Start";
			this.menuItemStart.Click += new System.EventHandler(this.menuItemStart_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 4;
			this.menuItem6.Text = "-";
			// 
			// menuItemAbout
			// 
			this.menuItemAbout.Index = 5;
			this.menuItemAbout.Text = "About...";
			this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 6;
			this.menuItem2.Text = "-";
			// 
			// menuItemExit
			// 
			this.menuItemExit.Index = 7;
			this.menuItemExit.Text = "Exit";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			// 
			// notifyIconStop
			// 
			this.notifyIconStop.ContextMenu = this.contextMenu1;
			this.notifyIconStop.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIconStop.Icon")));
			this.notifyIconStop.Text = "Stopped - Quick Business Manager Server ";
			this.notifyIconStop.MouseMove += new System.Windows.Forms.MouseEventHandler(this.notifyIconStop_MouseMove);
			this.notifyIconStop.DoubleClick += new System.EventHandler(this.notifyIconStop_DoubleClick);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(43, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Service";
			// 
			// textBoxPort
			// 
			this.textBoxPort.Location = new System.Drawing.Point(56, 56);
			this.textBoxPort.MaxLength = 5;
			this.textBoxPort.Name = "textBoxPort";
			this.textBoxPort.Size = new System.Drawing.Size(288, 20);
			this.textBoxPort.TabIndex = 2;
			this.textBoxPort.Text = "8050";
			this.textBoxPort.Validated += new System.EventHandler(this.textBoxPort_Validated);
			// 
			// labelPort
			// 
			this.labelPort.AutoSize = true;
			this.labelPort.Location = new System.Drawing.Point(8, 56);
			this.labelPort.Name = "labelPort";
			this.labelPort.Size = new System.Drawing.Size(26, 13);
			this.labelPort.TabIndex = 2;
			this.labelPort.Text = "Port";
			// 
			// buttonStart
			// 
			this.buttonStart.Enabled = false;
			this.buttonStart.Location = new System.Drawing.Point(208, 101);
			this.buttonStart.Name = "buttonStart";
			this.buttonStart.Size = new System.Drawing.Size(64, 32);
			this.buttonStart.TabIndex = 3;
			this.buttonStart.Text = "Start";
			this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
			// 
			// buttonStop
			// 
			this.buttonStop.Enabled = false;
			this.buttonStop.Location = new System.Drawing.Point(280, 101);
			this.buttonStop.Name = "buttonStop";
			this.buttonStop.Size = new System.Drawing.Size(64, 32);
			this.buttonStop.TabIndex = 4;
			this.buttonStop.Text = "Stop";
			this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
			// 
			// labelStatus
			// 
			this.labelStatus.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.labelStatus.Location = new System.Drawing.Point(2, 136);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(350, 24);
			this.labelStatus.TabIndex = 8;
			this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// serviceController
			// 
			this.serviceController.MachineName = "localhost";
			this.serviceController.ServiceName = "QuickBusinessManagerServer";
			// 
			// comboBoxServices
			// 
			this.comboBoxServices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxServices.Location = new System.Drawing.Point(56, 8);
			this.comboBoxServices.MaxLength = 64;
			this.comboBoxServices.Name = "comboBoxServices";
			this.comboBoxServices.Size = new System.Drawing.Size(288, 21);
			this.comboBoxServices.TabIndex = 0;
			this.comboBoxServices.SelectedIndexChanged += new System.EventHandler(this.comboBoxServices_SelectedIndexChanged);
			// 
			// notifyIconPause
			// 
			this.notifyIconPause.ContextMenu = this.contextMenu1;
			this.notifyIconPause.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIconPause.Icon")));
			this.notifyIconPause.Text = "Running - Quick Business Manager Server";
			this.notifyIconPause.MouseMove += new System.Windows.Forms.MouseEventHandler(this.notifyIconPause_MouseMove);
			this.notifyIconPause.DoubleClick += new System.EventHandler(this.notifyIconPause_DoubleClick);
			this.notifyIconPause.MouseDown += new System.Windows.Forms.MouseEventHandler(this.notifyIconPause_MouseDown);
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 3000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// textBoxServer
			// 
			this.textBoxServer.Location = new System.Drawing.Point(56, 32);
			this.textBoxServer.MaxLength = 64;
			this.textBoxServer.Name = "textBoxServer";
			this.textBoxServer.Size = new System.Drawing.Size(288, 20);
			this.textBoxServer.TabIndex = 1;
			this.textBoxServer.Validated += new System.EventHandler(this.textBoxServer_Validated);
			this.textBoxServer.TextChanged += new System.EventHandler(this.textBoxServer_TextChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 32);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(38, 13);
			this.label2.TabIndex = 10;
			this.label2.Text = "Server";
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Silver;
			this.ClientSize = new System.Drawing.Size(354, 165);
			this.Controls.Add(this.textBoxServer);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.labelPort);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxPort);
			this.Controls.Add(this.comboBoxServices);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.buttonStop);
			this.Controls.Add(this.buttonStart);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "QBM Service Manager";
			this.Deactivate += new System.EventHandler(this.MainForm_Deactivate);
			this.MaximizedBoundsChanged += new System.EventHandler(this.MainForm_MaximizedBoundsChanged);
			this.Activated += new System.EventHandler(this.MainForm_Activated);
			this.Move += new System.EventHandler(this.MainForm_Move);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.LocationChanged += new System.EventHandler(this.MainForm_LocationChanged);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			//
			// Execute only once
			//
			if( System.Diagnostics.Process.GetProcessesByName( 
				System.Diagnostics.Process.GetCurrentProcess().ProcessName ).Length > 1 )
			{
				System.Diagnostics.Process [] allProcesses = 
					System.Diagnostics.Process.GetProcessesByName( 
					System.Diagnostics.Process.GetCurrentProcess().ProcessName );

				// Counts copies of this program, this one included; with one other copy running
				// the count is 2.
				int count = 0;

				foreach( System.Diagnostics.Process proceso in allProcesses )
				{
					if( proceso.ProcessName == 
						System.Diagnostics.Process.GetCurrentProcess().ProcessName )
					{
						count++;
					}
				}

				// A second copy brings the other copy's window forward and quits without
				// creating a form.
				if( count > 1 )
				{
					// Takes the first listed process that is not this one; if this copy is listed
					// first, the second entry is used instead.
					System.Diagnostics.Process other = allProcesses[0];

					if( other.Id == System.Diagnostics.Process.GetCurrentProcess().Id )
						other = allProcesses[1];

					// The window handle is narrowed to uint without an overflow check.
					uint handle = unchecked( (uint) (long) other.MainWindowHandle );

					// A window hidden in the tray is no main window of its process, so it is
					// found by its title.
					if( handle == 0 )
						handle = Company.ClientLibraries.Win32API.FindWindow( null, 
							"QBM Service Manager" );

					// Raises the other copy's window and makes it visible again.
					Company.ClientLibraries.Win32API.SetForegroundWindow( handle );
					Company.ClientLibraries.Win32API.ShowWindow( handle, 1 );
					
					// Main returns before Application.Run, so this copy never builds a form and
					// ends here.
					System.Windows.Forms.Application.Exit();
					return;
				}
			}

			// Runs the message loop until Exit calls Application.Exit or the form is closed while
			// not active.
			System.Windows.Forms.Application.Run(new MainForm());
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// Index 0 means a different service in each mode: multi-user gives QBMServiceName,
			// SQLServiceName, SQLAgentName; otherwise SQLServiceName, SQLAgentName.
			if(GlobalRules.IsMultiUser)
				comboBoxServices.Items.Add( QBMServiceName );
			
			comboBoxServices.Items.Add( SQLServiceName );
			comboBoxServices.Items.Add( SQLAgentName );

			try
			{
				// Setting textBoxServer.Text also raises TextChanged, which copies the name into
				// serviceController again.
				serviceController.MachineName = Environment.MachineName;
				textBoxServer.Text = Environment.MachineName;

				if(GlobalRules.IsMultiUser)
					serviceController.ServiceName = QBMServiceName;

				// Selecting index 0 raises SelectedIndexChanged, which binds the controller to
				// that service, loads its stored settings and draws the first status; any
				// exception here is ignored.
				comboBoxServices.SelectedIndex = 0;
			}
			catch
			{
			}
		}

		private void buttonStop_Click(object sender, System.EventArgs e)
		{
			Stop( false );
		}
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
  		// Closing only hides the form while it is the active window; isActivated is cleared on
  		// Deactivate, so a close request arriving while the form is not active (for example when
  		// hidden in the tray) closes the main form, which ends the application.
  		if( sender.ToString() == this.ToString() && isActivated )
			{
				// Cancelling the close keeps the process and its tray icon alive, and the settings
				// are saved as the window goes.
				e.Cancel = true;
				this.Hide();

				SaveData();

				isActivated = false;
			}
		}

		private void menuItemFilePause_Click(object sender, System.EventArgs e)
		{
		}

		private void MainForm_MaximizedBoundsChanged(object sender, System.EventArgs e)
		{
		}

		private void WriteMessage( string message )
		{
		}

		/// <summary>
		/// Returns false only when the user declines; a failed or timed-out stop is reported
		/// through ErrorHelper and still returns true.
		/// </summary>
		private bool Stop( bool suppressMessage )
		{
			if( !suppressMessage )
			{
				if( ErrorHelper.QuestionMessageYesNo( 
					"Are you sure you wish to STOP the " +
					serviceController.ServiceName + " service on " + @"\\" +
					textBoxServer.Text + "?" ) == DialogResult.No ) 
				{
					return false;
				}
			}

			try 
			{
				// The request is sent first; the following DoEvents and SetStates calls let the
				// window update before the wait below blocks the UI thread.
				serviceController.Stop();

				this.Cursor = Cursors.WaitCursor;

				Application.DoEvents();

				SetStates();

				Application.DoEvents();

				// The TimeSpan of days, hours and minutes is two minutes; WaitForStatus throws if
				// Stopped is not reached by then, which lands in the catch below.
				serviceController.WaitForStatus( ServiceControllerStatus.Stopped, 
					new TimeSpan( 0, 0, 2, 0, 0 ) ); 
			}
			catch( Exception ex )
			{
				ErrorHelper.ProcessError( ex );
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}

			// Redraws from the final status whether or not the stop succeeded.
			SetStates();
			
			Application.DoEvents(); 

			return true;
		}

		private void menuItemFileExit_Click(object sender, System.EventArgs e)
		{
			Exit();
		}

		private void Exit()
		{
			// Hiding all three icons first removes them from the tray as the process ends.
			notifyIconPlay.Visible = false;
			notifyIconStop.Visible = false;
			notifyIconPause.Visible = false;

			// Exit ends the program even while the window is active, which Closing would hide.
			isActivated = false;

			Application.Exit();
		}

		private void menuItemOpen_Click(object sender, System.EventArgs e)
		{
			Show();
		}

		private void menuItemStop_Click(object sender, System.EventArgs e)
		{
			Stop( false );
		}

		private void Start()
		{
			try 
			{
				// A stopped service is started and a paused one continued; for any other status no
				// request is sent, yet the wait below still runs until Running or the two-minute
				// limit.
				if( serviceController.Status == ServiceControllerStatus.Stopped )
					serviceController.Start();
				else if( serviceController.Status == ServiceControllerStatus.Paused )
					serviceController.Continue();

				this.Cursor = Cursors.WaitCursor;

				Application.DoEvents();

				SetStates();

				Application.DoEvents();

				// Throws on timeout after two minutes; the catch reports it and the final
				// SetStates shows whatever status the service reached.
				serviceController.WaitForStatus( 
					ServiceControllerStatus.Running, new TimeSpan( 0, 0, 2, 0, 0 ) ); 
			}
			catch( Exception ex )
			{
				ErrorHelper.ProcessError( ex );
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}

			SetStates();
			
			Application.DoEvents();
		}

		private void menuItemFileStart_Click(object sender, System.EventArgs e)
		{
			Start();
		}

		private void menuItemFileStop_Click(object sender, System.EventArgs e)
		{
			Stop( false );
		}

		private void menuItemStart_Click(object sender, System.EventArgs e)
		{
			Start();
		}

		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			Exit();
		}

		private void notifyIconPlay_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		private void ShowForm()
		{
			// Activate raises Activated, which sets isActivated so that closing the window
			// afterwards hides it again.
			Show();
			BringToFront();
			Activate();
		}

		private void notifyIconPlay_DoubleClick(object sender, System.EventArgs e)
		{
			ShowForm();
		}

		private void MainForm_Activated(object sender, System.EventArgs e)
		{
			if( isFirstTimeActivated )
			{
				SetStates();

				isFirstTimeActivated = false;
			}

			isActivated = true;

			// An emptied server box is refilled with the local machine name whenever the window
			// becomes active.
			if( textBoxServer.Text.Trim().Length == 0 )
				textBoxServer.Text = System.Environment.MachineName;
		}

		private void About()
		{
			// The dialog is modal and owned by this form; IsTrial is passed on to it.
			AboutForm dlg = new AboutForm( 
				GlobalRules.IsTrial );

			dlg.ShowDialog( this );
		}

		private void menuItemHelpAbout_Click(object sender, System.EventArgs e)
		{
			About();
		}

		private void menuItemAbout_Click(object sender, System.EventArgs e)
		{
			About();
		}

		private void notifyIconStop_DoubleClick(object sender, System.EventArgs e)
		{
			// All three tray icons share one double-click behaviour: pause forwards to stop, stop
			// to play, and play opens the window.
			notifyIconPlay_DoubleClick( sender, e );
		}

		private void menuItemClear_Click(object sender, System.EventArgs e)
		{
		}

		private void buttonStart_Click(object sender, System.EventArgs e)
		{
			Start();
		}

		private void buttonPause_Click(object sender, System.EventArgs e)
		{
			Pause();
		}

		private void SetStates()
		{
			try
			{
				// Maps the controller's status onto the controls: exactly one tray icon is shown
				// for Running, Stopped or Paused, and the window icon follows it.
				switch( serviceController.Status )
				{
					case ServiceControllerStatus.Running:
						menuItemStart.Text = serviceController.ServiceName + " - Start";
						menuItemStop.Text = serviceController.ServiceName + " - Stop";

						buttonStop.Enabled = true;
						menuItemStop.Enabled = true;
						buttonStart.Enabled = false;
						menuItemStart.Enabled = false;
				
						notifyIconStop.Visible = false;
						notifyIconPlay.Visible = true;
						notifyIconPause.Visible = false;

						this.Icon = notifyIconPlay.Icon;

						// The assignment to labelStatus.Text yields the full line, so the label
						// keeps it whole while the tray text gets TrayText's cut copy.
						notifyIconPlay.Text = TrayText( 
							labelStatus.Text = "Running - " + @"\\" + 
							serviceController.MachineName + " - " + serviceController.ServiceName );

						menuItemStart.Text = serviceController.ServiceName + " - Start";
						menuItemStop.Text = serviceController.ServiceName + " - Stop";
						buttonStart.Text = "Start";
						break;

					// Pending states only rewrite the status label and notifyIconStop's text;
					// buttons, menus and icon visibility keep what the last settled state set, and
					// statuses with no case change nothing.
					case ServiceControllerStatus.StartPending:
						notifyIconStop.Text = TrayText( 
							labelStatus.Text = "Starting - " + @"\\" + 
							serviceController.MachineName + " - " + serviceController.ServiceName );
						break;

					case ServiceControllerStatus.Stopped:
						menuItemStart.Text = serviceController.ServiceName + " - Start";
						menuItemStop.Text = serviceController.ServiceName + " - Stop";

						buttonStop.Enabled = false;
						menuItemStop.Enabled = false;
						buttonStart.Enabled = true;
						menuItemStart.Enabled = true;
				
						notifyIconStop.Visible = true;
						notifyIconPlay.Visible = false;
						notifyIconPause.Visible = false;

						this.Icon = notifyIconStop.Icon;
						
						notifyIconStop.Text = TrayText( 
							labelStatus.Text = "Stoped - " + @"\\" + 
							serviceController.MachineName + " - " + serviceController.ServiceName );
						
						menuItemStart.Text = serviceController.ServiceName + " - Start";
						menuItemStop.Text = serviceController.ServiceName + " - Stop";
						buttonStart.Text = "Start";
						break;

					case ServiceControllerStatus.StopPending:
						notifyIconStop.Text = TrayText( 
							labelStatus.Text = "Stopping - " + @"\\" + 
							serviceController.MachineName + " - " + serviceController.ServiceName );
						break;

					// Paused enables both buttons and relabels Start as Continue, matching Start
					// calling Continue for a paused service.
					case ServiceControllerStatus.Paused:
						menuItemStart.Text = serviceController.ServiceName + " - Continue";
						menuItemStop.Text = serviceController.ServiceName + " - Stop";

						buttonStop.Enabled = true;
						menuItemStop.Enabled = true;
						buttonStart.Enabled = true;
						menuItemStart.Enabled = true;
				
						notifyIconStop.Visible = false;
						notifyIconPlay.Visible = false;
						notifyIconPause.Visible = true;

						this.Icon = notifyIconPause.Icon;

						notifyIconPause.Text = TrayText( 
							labelStatus.Text = "Paused - " + @"\\" + 
							serviceController.MachineName + " - " + serviceController.ServiceName );

						buttonStart.Text = "Continue";
						menuItemStart.Text = serviceController.ServiceName + " - Continue";
						menuItemStop.Text = serviceController.ServiceName + " - Stop";
						break;
				}
			}
			catch
			{
				// Reading Status throws when the machine or service cannot be reached; the form
				// then shows as stopped with every action disabled.
				notifyIconStop.Visible = true;
				notifyIconPlay.Visible = false;
				notifyIconPause.Visible = false;

				buttonStop.Enabled = buttonStart.Enabled = false;
				menuItemStop.Enabled = menuItemStart.Enabled = false;
				this.Icon = notifyIconStop.Icon;

				labelStatus.Text = "Not connected - " + @"\\" + 
					serviceController.MachineName + " - " + serviceController.ServiceName;
			}

			// Lets the changed controls repaint at once, which matters when called between a
			// request and a long blocking wait.
			Application.DoEvents();
		}

		/// <summary>
		/// Cuts a status line to the 63 characters that a tray icon's text may hold; a longer one,
		/// such as one naming a server by its full name, throws.
		/// </summary>
		private static string TrayText( string text )
		{
			// Example: "Starting - " (11), two backslashes plus a 40-character machine name (42),
			// " - " (3) and SQLAgentName (19) make 75 characters, cut to 63, which drops the last
			// 12 of the service name.
			return text.Length > 63 ? text.Substring( 0, 63 ) : text;
		}

		private void Pause()
		{
			// Same confirm, request and two-minute wait as Stop, but with no return value and a
			// single SetStates at the end.
			if( ErrorHelper.QuestionMessageYesNo( 
				"Are you sure you wish to PAUSE the " + 
				serviceController.ServiceName + " service on " + @"\\" +
				textBoxServer.Text + "?" ) == DialogResult.No ) 
			{
				return;
			}

			try 
			{
				serviceController.Pause();

				this.Cursor = Cursors.WaitCursor;

				Application.DoEvents();

				serviceController.WaitForStatus( ServiceControllerStatus.Paused, 
					new TimeSpan( 0, 0, 2, 0, 0 ) ); 
			}
			catch( Exception ex )
			{
				ErrorHelper.ProcessError( ex );
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}

			SetStates();
		}

		private void comboBoxServices_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// ServiceController rejects an empty machine name, so the box is filled before
			// MachineName is set below.
			if( textBoxServer.Text.Trim().Length == 0 )
				textBoxServer.Text = System.Environment.MachineName;

			try
			{
				// Index 0 is QBMServiceName in multi-user mode and SQLServiceName otherwise; only
				// the former shows the port box.
				if( comboBoxServices.SelectedIndex == 0 )
				{
					if(GlobalRules.IsMultiUser)
					{
						serviceController.ServiceName = QBMServiceName;
						textBoxPort.Enabled = true;
						labelPort.Visible = textBoxPort.Visible = true;
					}
					else
					{
						serviceController.ServiceName = SQLServiceName;
						textBoxPort.Enabled = false;
						textBoxPort.Text = "";
						labelPort.Visible = textBoxPort.Visible = false;
					}

					serviceController.MachineName = textBoxServer.Text;
				}
				else if(comboBoxServices.SelectedIndex == 1 && GlobalRules.IsMultiUser )
				{
					serviceController.ServiceName = SQLServiceName;
					textBoxPort.Enabled = false;
					textBoxPort.Text = "";
					serviceController.MachineName = textBoxServer.Text;
					labelPort.Visible = textBoxPort.Visible = false;
				}
				else
				{
					// Remaining entries use their own text as the service name: SQLAgentName, at
					// index 2 in multi-user mode or index 1 otherwise.
					serviceController.ServiceName = comboBoxServices.Text;
					textBoxPort.Enabled = false;
					textBoxPort.Text = "";
					serviceController.MachineName = textBoxServer.Text;
					labelPort.Visible = textBoxPort.Visible = false;
				}

				// Stored settings are loaded only for this one service, compared without regard to
				// case; LoadData may replace the port and server text.
				if( serviceController.ServiceName.ToLower() == 
					"quickbusinessmanagerserver" )
				{
					LoadData();
				}

				SetStates();
			}
			catch
			{
			}
		}

		private void SaveData()
		{
			RegistryHelper rh = null;

			if( textBoxServer.Text.Trim().Length == 0 )
				textBoxServer.Text = System.Environment.MachineName;
			
			try
			{
				// Settings are keyed by the current service name, so each service keeps its own
				// server and port; a failure such as no write access to the local machine hive is
				// ignored and nothing is reported.
				rh = new RegistryHelper( Registry.LocalMachine, "Options", 
					serviceController.ServiceName, true );

				// Port is written only while index 0 is selected.
				if( comboBoxServices.SelectedIndex == 0 )
					rh.SetValue( "Port", textBoxPort.Text );

				rh.SetValue( "Server", textBoxServer.Text );

				rh.SaveForm( this );
			}
			catch
			{
			}
			finally
			{
				if( rh != null )
					rh.Dispose();
			}
		}

		private void LoadData()
		{
			RegistryHelper rh = null;
			
			try
			{
				rh = new RegistryHelper( Registry.LocalMachine, "Options", 
					serviceController.ServiceName, false );

				// Missing values fall back to port 8050 and the local machine name; any exception
				// also resets the port to 8050.
				if( comboBoxServices.SelectedIndex == 0 )
					textBoxPort.Text = rh.GetStringValue( "Port", "8050" );
				else
					textBoxPort.Text = "";

				textBoxServer.Text = 
					rh.GetStringValue( "Server", System.Environment.MachineName );
				
				if( textBoxServer.Text.Trim().Length == 0 )
					textBoxServer.Text = System.Environment.MachineName;

				rh.LoadForm( this );
			}
			catch
			{
				textBoxPort.Text = "8050";
			}
			finally
			{
				if( rh != null )
					rh.Dispose();
			}
		}

		private void notifyIconPlay_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		private void notifyIconStop_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		private void notifyIconPause_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		private void notifyIconPause_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		private void notifyIconPause_DoubleClick(object sender, System.EventArgs e)
		{
			notifyIconStop_DoubleClick( sender, e );
		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			// Refresh makes Status be read again from the service manager instead of returning the
			// value cached on the controller, so changes made elsewhere show within three seconds.
			serviceController.Refresh();
			SetStates();
		}

		private void textBoxServer_Validated(object sender, System.EventArgs e)
		{
			try
			{
				// Unlike TextChanged, this also refills an emptied box with the local machine
				// name.
				if( textBoxServer.Text.Trim().Length == 0 )
					textBoxServer.Text = System.Environment.MachineName;

				serviceController.MachineName = textBoxServer.Text;
			}
			catch
			{
			}
		}

		private void textBoxPort_Validated(object sender, System.EventArgs e)
		{
			try
			{
				// int.Parse throws for empty or non-numeric text such as "80a", which takes the
				// catch branch; "80" parses but fails the 1000 to 65535 range, as does "99999",
				// the largest five-character entry.
				int port = int.Parse( textBoxPort.Text );

				if( port < 1000 || port > 65535 )
				{
					ErrorHelper.WarningMessage( 
						"Please enter a port number between 1000 and 65535." );

					// Focus returns to the box with its text selected, and the invalid value is
					// not saved.
					textBoxPort.Focus();
					textBoxPort.SelectAll();
					return;
				}
			}
			catch
			{
				ErrorHelper.WarningMessage( 
					"Please enter a numeric value for the port." );

				textBoxPort.Focus();
				textBoxPort.SelectAll();
				return;
			}

			// Only a port that passed both checks reaches SaveData.
			SaveData();
		}

		private void textBoxServer_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Runs on every keystroke so the controller follows the box; partial or invalid
				// names are rejected by the setter and ignored here.
				serviceController.MachineName = textBoxServer.Text;
			}
			catch
			{
			}
		}

		private void MainForm_Move(object sender, System.EventArgs e)
		{
		}

		private void MainForm_LocationChanged(object sender, System.EventArgs e)
		{
			// The window is first placed before Load has selected a service and read the stored
			// settings; saving then would overwrite them. A minimized window stands off the
			// screen, where the next start would put it back.
			if( comboBoxServices.SelectedIndex >= 0 && WindowState != FormWindowState.Minimized )
				SaveData();
		}

		private void MainForm_Deactivate(object sender, System.EventArgs e)
		{
		    isActivated = false;
		}
	}
}
