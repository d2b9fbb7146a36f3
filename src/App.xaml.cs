/*
 * Starts the hub. The stored language is applied first; then a SHOW command is offered to a hub
 * that already runs for this user, and this process exits when one answers. Otherwise it serves
 * IPC commands, which show the main window or tie a child's PID to its app, and opens the main
 * window. Its close button only hides it; closing the window itself ends the process.
 */
using System.Windows;
using Hub_Manager.Services;
using Hub_Manager.UI;

namespace Hub_Manager
{
    public partial class App : Application
    {
        /// <summary>
        /// The one ProcessManagerService of the process, shared by every window.
        /// </summary>
        public static ProcessManagerService ProcessManager { get; } = new ProcessManagerService();

        private IpcService? _ipc;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ProcessManager.LoadSelectedLanguage();

            if (IpcService.SendCommand("SHOW"))
            {
                Shutdown();
                return;
            }

            var hub = new MainWindow();
            MainWindow = hub;

            // IpcService raises its events on thread-pool threads, so each one is moved onto the
            // UI thread.
            _ipc = new IpcService();
            _ipc.ShowHubRequested += () => Dispatcher.Invoke(hub.ShowHub);
            _ipc.ShowHubAtRequested += (x, y) => Dispatcher.Invoke(() => hub.ShowHubAt(x, y));
            _ipc.ChildPidRegistered += pid => Dispatcher.Invoke(() => ProcessManager.RegisterChildPid(pid));
            _ipc.StartServer();

            hub.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _ipc?.StopServer();
            base.OnExit(e);
        }
    }
}
