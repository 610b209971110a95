/*
 * Starts and stops a scripting server built by a supplied factory, and exposes its state to a
 * bound view. The constructor probes upward from port 62535 for one with no active TCP listener,
 * and each change to Port repeats that check. RunCommand and StopCommand are created on first
 * read. The setters of IsRunning, AutoAssignPort and PortAvailble refresh the commands'
 * can-execute state, so buttons follow the state. Run builds a new server on each call and reports
 * any failure through ErrorHappened, leaving the status at NotRunningStatus.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsProject;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Input;

namespace DipsProject.ViewModels
{
    public class ScriptingStatusVM : ObservableObject
    {
        /// <summary>
        /// Values shown through StatusString; Run and Stop switch between them.
        /// </summary>
        public const string NotRunningStatus = "Off";
        public const string RunningStatus = "Active";

        //Fields
        private readonly Func<AppAPI.APIImplementation> apiBuilder;
        /// <summary>
        /// Replaced on every Run; Stop calls StopServer on the most recently built one.
        /// </summary>
        private AppAPI.APIImplementation server;
        private int port;
        /// <summary>
        /// The port the server reports after starting, which differs from port when auto-assign
        /// passes 0.
        /// </summary>
        private ushort _boundPort;
        private bool autoAssignPort;
        private bool _portAvailable;

        private RelayCommand _runCommand;
        private RelayCommand _StopCommand;
        private bool _isRunning;
        private string _statusString;

        //Constructors
        public ScriptingStatusVM(Func<AppAPI.APIImplementation> apiBuilder)
        {
            this.apiBuilder = apiBuilder;
            StatusString = NotRunningStatus;
            AutoAssignPort = true;
            // Setting Port runs the availability check, so the loop below starts from a current
            // PortAvailble.
            Port = 62535;

            // At most 50 further ports are tried, 62536 to 62585; if all are busy, Port stays at
            // 62585 and PortAvailble is false.
            long tries = 50;
            while (tries > 0 && !PortAvailble)
            {
                Port++;
                tries--;
            }
        }

        //Properties
        public int Port
        {
            get => port;
            set
            {
                port = value;
                PortAvailble = IsPortAvailable();
                OnPropertyChanged(nameof(Port));
            }
        }

        public ushort BoundPort
        {
            get => _boundPort;
            protected set
            {
                _boundPort = value;
                OnPropertyChanged(nameof(BoundPort));
            }
        }

        public bool AutoAssignPort
        {
            get => autoAssignPort;
            set
            {
                autoAssignPort = value;
                // Null-conditional because the commands exist only after RunCommand or StopCommand
                // is first read.
                _runCommand?.NotifyCanExecuteChanged();
                OnPropertyChanged(nameof(AutoAssignPort));
            }
        }

        public bool PortAvailble
        {
            get => _portAvailable;
            protected set
            {
                _portAvailable = value;
                _runCommand?.NotifyCanExecuteChanged();
                OnPropertyChanged(nameof(PortAvailble));
            }
        }

        private bool IsPortAvailable()
        {
            // Only active TCP listeners are compared, on any address; the result is a snapshot, so
            // the port can still be taken before Run.
            IPEndPoint[] tcpConnInfoArray = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
            bool isAvailable = true;
            foreach (var endpoint in tcpConnInfoArray)
            {
                if (endpoint.Port == port)
                {
                    isAvailable = false;
                    break;
                }
            }
            return isAvailable;
        }

        public ICommand RunCommand => _runCommand ?? (_runCommand = new RelayCommand(Run, CanRun));

        public ICommand StopCommand => _StopCommand ?? (_StopCommand = new RelayCommand(Stop, CanStop));

        public void Run()
        {
            try
            {
                // A builder failure leaves no server to stop, so only the status is reset.
                server = apiBuilder.Invoke();
            }
            catch (Exception e)
            {
                IsRunning = false;
                StatusString = NotRunningStatus;
                ErrorHappened?.Invoke(e.Message);
                return;
            }

            try
            {
                // When AutoAssignPort is true, 0 is passed instead of port, and BoundPort then
                // takes the port the server reports.
                server.StartServer((autoAssignPort ? 0: port),true);
                IsRunning = true;
                StatusString = RunningStatus;
                BoundPort = (ushort)server.GetPort();
            }
            catch(Exception e) 
            {
                // The server built above is stopped before the failure is reported.
                server.StopServer();
                IsRunning = false;
                StatusString = NotRunningStatus;
                ErrorHappened?.Invoke(e.Message);
            }
        }

        public bool CanRun()
        {
            // With AutoAssignPort on, port availability is not required.
            return (PortAvailble || AutoAssignPort) && !IsRunning;
        }

        public bool IsRunning
        {
            get => _isRunning;
            protected set
            {
                _isRunning = value;
                _runCommand?.NotifyCanExecuteChanged();
                _StopCommand?.NotifyCanExecuteChanged();
                OnPropertyChanged(nameof(IsRunning));
            }
        }

        public void Stop()
        {
            // Stop tolerates a missing server; the command is guarded by CanStop.
            server?.StopServer();
            IsRunning = false;
            StatusString = NotRunningStatus;
        }

        public bool CanStop() => IsRunning;

        public string StatusString
        {
            get => _statusString;
            protected set
            {
                _statusString = value;
                OnPropertyChanged(nameof(StatusString));
                // LongStatusString depends on IsRunning but is notified here; every path that sets
                // IsRunning sets StatusString right after it.
                OnPropertyChanged(nameof(LongStatusString));
            }
        }

        /// <summary>
        /// NextStatusString raises no change notification of its own.
        /// </summary>
        public string NextStatusString => !IsRunning ? " Run" : "stop";
        public string LongStatusString => !IsRunning ? "Disconnected" : "Connected";

        //Events
        public event Action<string> ErrorHappened;
    }
}
