/*
 * Runs a named-pipe command server inside the hub, and offers a static client that sends one
 * command and waits for a reply. StartServer starts a background loop that creates a new pipe
 * instance, waits for a client, hands the connected instance to its own task, and then loops to
 * accept the next client. Each connection carries one length-prefixed string. The handler raises
 * the matching event and writes an "OK:" reply. StopServer cancels the shared token, which ends
 * the loop. Events are raised on thread-pool threads, not the UI thread.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace Hub_Manager.Services;

public class IpcService
{
    public const string PipeName = "BraviriaPoeSuiteHubPipe";
    
    public event Action? ShowHubRequested;
    public event Action<double, double>? ShowHubAtRequested;
    
    /// <summary>
    /// Raised when a spawned child process registers its real PID via named pipe.
    /// </summary>
    public event Action<int>? ChildPidRegistered;
    
    /// <summary>
    /// Created by StartServer and cancelled by StopServer; calling StopServer before StartServer
    /// does nothing because of the null-conditional call.
    /// </summary>
    private CancellationTokenSource _cts;

    // ASFW_ANY = -1 allows the calling process to grant foreground rights to any other process
    private const int ASFW_ANY = -1;
    /// <summary>
    /// SendCommand calls this so the process receiving the command is allowed to bring its own
    /// window to the foreground.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool AllowSetForegroundWindow(int dwProcessId);
    
    public void StartServer()
    {
        _cts = new CancellationTokenSource();
        Task.Run(() => ServerLoop(_cts.Token));
    }
    
    public void StopServer()
    {
        _cts?.Cancel();
    }

    private async Task ServerLoop(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            NamedPipeServerStream? serverStream = null;
            try
            {
                // MaxAllowedServerInstances lets a new listening instance exist while earlier
                // connections are still being handled on their own tasks.
                serverStream = new NamedPipeServerStream(
                    PipeName, 
                    PipeDirection.InOut, 
                    NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous);

                await serverStream.WaitForConnectionAsync(token);
                
                // We have a connection, handle it in a separate task so we can listen for the next one
                var connectedServer = serverStream;
                // Clearing the local keeps the catch blocks below from disposing a stream that the
                // handler task now owns.
                serverStream = null; // Transfer ownership
                
                _ = Task.Run(() => 
                {
                    using (connectedServer)
                    {
                        try
                        {
                            // ReadString reads a 7-bit encoded length prefix followed by UTF-8
                            // bytes, which matches what BinaryWriter.Write(string) sends in
                            // SendCommand.
                            using var reader = new BinaryReader(connectedServer);
                            using var writer = new BinaryWriter(connectedServer);
                            
                            string message = reader.ReadString();
                            // An empty message gets no reply, so the client's ReadString fails and
                            // SendCommand returns false.
                            if (!string.IsNullOrEmpty(message))
                            {
                                if (message.Equals("SHOW", StringComparison.OrdinalIgnoreCase))
                                {
                                    ShowHubRequested?.Invoke();
                                    writer.Write("OK:SHOW");
                                    connectedServer.Flush();
                                }
                                else if (message.StartsWith("SHOW_RECT:", StringComparison.OrdinalIgnoreCase))
                                {
                                    string payload = message.Substring("SHOW_RECT:".Length);
                                    var parts = payload.Split(',');
                                    // Parsing uses the invariant culture, so '.' is the decimal
                                    // point and the commas only separate the four values; for
                                    // example, "SHOW_RECT:0,0,1920,1080" gives a centre of (960,
                                    // 540).
                                    if (parts.Length == 4 &&
                                        double.TryParse(parts[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double left) &&
                                        double.TryParse(parts[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double top) &&
                                        double.TryParse(parts[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double right) &&
                                        double.TryParse(parts[3], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double bottom))
                                    {
                                        double centerX = (left + right) / 2.0;
                                        double centerY = (top + bottom) / 2.0;
                                        ShowHubAtRequested?.Invoke(centerX, centerY);
                                    }
                                    else
                                    {
                                        // A malformed payload still shows the hub and still gets
                                        // the OK:SHOW_RECT reply below.
                                        ShowHubRequested?.Invoke(); // Fallback
                                    }
                                    writer.Write("OK:SHOW_RECT");
                                    connectedServer.Flush();
                                }
                                else if (message.StartsWith("REGISTER_PID:", StringComparison.OrdinalIgnoreCase))
                                {
                                    string pidStr = message.Substring("REGISTER_PID:".Length);
                                    // A non-numeric payload raises no event, but the client still
                                    // receives OK:REGISTERED.
                                    if (int.TryParse(pidStr, out int realPid))
                                    {
                                        ChildPidRegistered?.Invoke(realPid);
                                    }
                                    writer.Write("OK:REGISTERED");
                                    connectedServer.Flush();
                                }
                                else
                                {
                                    // Unknown commands also get a reply starting with "OK", so
                                    // SendCommand returns true for any non-empty command that a
                                    // running server reads.
                                    writer.Write("OK:UNKNOWN");
                                    connectedServer.Flush();
                                }
                            }
                        }
                        catch { }
                        try
                        {
                            connectedServer.Disconnect();
                        }
                        catch {}
                    }
                }, token);
            }
            catch (OperationCanceledException)
            {
                // Cancellation while waiting for a connection ends up here: the unconnected
                // instance is disposed and the loop exits.
                serverStream?.Dispose();
                break;
            }
            catch
            {
                // If pipe fails to connect (e.g. instance count reached temporarily), wait and retry
                serverStream?.Dispose();
                // If cancellation happens during this delay, the exception leaves ServerLoop and
                // ends it.
                await Task.Delay(100, token);
            }
        }
    }

    /// <summary>
    /// Synchronous send used to check if an instance is already running
    /// </summary>
    public static bool SendCommand(string command, int timeoutMs = 1500)
    {
        // Returns true only when the connection succeeds within timeoutMs and the reply starts
        // with "OK"; any exception, including when no server is present, gives false. Only the
        // connect step is bounded by timeoutMs; the read waits until the server replies or closes
        // the pipe.
        try
        {
            // Allow the target process (e.g., Hub Manager) to bring itself to the foreground
            try { AllowSetForegroundWindow(ASFW_ANY); } catch { }

            // "." names the local machine, so only a hub on this computer can answer.
            using var client = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
            client.Connect(timeoutMs);
            
            using var writer = new BinaryWriter(client);
            using var reader = new BinaryReader(client);
            
            writer.Write(command);
            client.Flush();
            
            string response = reader.ReadString();
            return response != null && response.StartsWith("OK");
        }
        catch
        {
            return false; // No existing pipe or server
        }
    }
}
