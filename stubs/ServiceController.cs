// Stand-in for the Windows Service Control Manager's ServiceController, which Mono does not
// implement outside Windows. The folder named by the SCM_ROOT environment variable holds one
// folder a computer, named as the machine name is typed, and in it one file an installed service,
// holding the name of its status (Stopped, Running, Paused, StartPending, ...).
using System;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		StartPending = 2,
		StopPending = 3,
		Running = 4,
		ContinuePending = 5,
		PausePending = 6,
		Paused = 7
	}

	/// <summary>
	/// A service of a computer, with its status cached until Refresh.
	/// </summary>
	public class ServiceController
	{
		private string machineName = ".";
		private string serviceName = "";
		private ServiceControllerStatus? status;

		public string MachineName
		{
			get { return machineName; }
			set
			{
				if( value == null || value.Trim().Length == 0 )
					throw new ArgumentException( "Invalid value '" + value + "' for MachineName." );

				machineName = value;
				status = null;
			}
		}

		public string ServiceName
		{
			get { return serviceName; }
			set
			{
				serviceName = value;
				status = null;
			}
		}

		public ServiceControllerStatus Status
		{
			get
			{
				if( status == null )
					status = ReadStatus();

				return status.Value;
			}
		}

		public void Refresh()
		{
			status = null;
		}

		public void Start()
		{
			Control( "start", ServiceControllerStatus.Running, ServiceControllerStatus.Stopped );
		}

		public void Stop()
		{
			Control( "stop", ServiceControllerStatus.Stopped, ServiceControllerStatus.Running, 
				ServiceControllerStatus.Paused );
		}

		public void Pause()
		{
			Control( "pause", ServiceControllerStatus.Paused, ServiceControllerStatus.Running );
		}

		public void Continue()
		{
			Control( "continue", ServiceControllerStatus.Running, ServiceControllerStatus.Paused );
		}

		/// <summary>
		/// Polls the status until it is the one wanted; throws when the timeout passes first.
		/// </summary>
		public void WaitForStatus( ServiceControllerStatus desiredStatus, TimeSpan timeout )
		{
			DateTime end = DateTime.UtcNow + timeout;

			Refresh();

			while( Status != desiredStatus )
			{
				if( DateTime.UtcNow >= end )
					throw new TimeoutException( "Time out has expired and the operation has not been completed." );

				Thread.Sleep( 250 );
				Refresh();
			}
		}

		private string FilePath
		{
			get
			{
				string root = Environment.GetEnvironmentVariable( "SCM_ROOT" );
				string computer = Path.Combine( root ?? "", machineName );

				if( root == null || !Directory.Exists( computer ) )
					throw new InvalidOperationException( "Cannot open Service Control Manager on computer '" + 
						machineName + "'." );

				string path = Path.Combine( computer, serviceName );

				if( !File.Exists( path ) )
					throw new InvalidOperationException( "Service " + serviceName + 
						" was not found on computer '" + machineName + "'." );

				return path;
			}
		}

		private ServiceControllerStatus ReadStatus()
		{
			return (ServiceControllerStatus) Enum.Parse( typeof( ServiceControllerStatus ), 
				File.ReadAllText( FilePath ).Trim() );
		}

		/// <summary>
		/// Writes the status a control leads to, refusing it unless the service is in one of the
		/// states that accept it.
		/// </summary>
		private void Control( string command, ServiceControllerStatus result, 
			params ServiceControllerStatus[] accepted )
		{
			if( Array.IndexOf( accepted, ReadStatus() ) < 0 )
				throw new InvalidOperationException( "Cannot " + command + " " + serviceName + 
					" service on computer '" + machineName + "'." );

			File.WriteAllText( FilePath, result.ToString() );
		}
	}
}
