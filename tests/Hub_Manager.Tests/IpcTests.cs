using System;
using System.Collections.Concurrent;
using System.Threading;
using Hub_Manager.Services;
using Xunit;

// I18n.CurrentLang, the pipe name and the launcher folder are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hub_Manager.Tests
{
    public class IpcTests
    {
        [Fact]
        public void ServerAnswersHubCommandsAndClientFailsWithoutServer()
        {
            Assert.False(IpcService.SendCommand("SHOW", 300));

            var events = new BlockingCollection<string>();
            var ipc = new IpcService();
            ipc.ShowHubRequested += () => events.Add("show");
            ipc.ShowHubAtRequested += (x, y) => events.Add($"at {x},{y}");
            ipc.ChildPidRegistered += pid => events.Add($"pid {pid}");
            ipc.StartServer();
            try
            {
                string Next(string command)
                {
                    Assert.True(IpcService.SendCommand(command, 5000));
                    Assert.True(events.TryTake(out var e, 5000));
                    return e!;
                }

                Assert.Equal("show", Next("SHOW"));
                Assert.Equal("at 960,540", Next("SHOW_RECT:0,0,1920,1080"));
                Assert.Equal("pid 1234", Next("REGISTER_PID:1234"));
                Assert.Equal("show", Next("SHOW_RECT:0,0,wide"));

                Assert.True(IpcService.SendCommand("REGISTER_PID:abc", 5000));
                Assert.False(events.TryTake(out _, 300));
            }
            finally
            {
                ipc.StopServer();
            }
        }
    }
}
