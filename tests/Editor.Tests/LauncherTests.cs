/*
 * Sends a string from an editor-side CommunicationProtocol, writing to a named pipe client, to a
 * launcher-side one reading from the server end. The pipe name carries a fresh GUID so that
 * concurrent runs don't share a pipe. Once the writer has closed its end, a further ReadString is
 * expected to return an empty string.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using HHTools.Remoting;
using Xunit;

namespace Editor.Tests
{
    public class LauncherTests
    {
        [Fact]
        public async Task Editor_answer_reaches_the_launcher_over_its_pipe()
        {
            string name = "LauncherPipe_" + Guid.NewGuid().ToString("N");
            using (var server = new NamedPipeServerStream(name, PipeDirection.In))
            {
                Task editor = Task.Run(() =>
                {
                    using (var client = new NamedPipeClientStream(".", name, PipeDirection.Out))
                    {
                        // Waits up to 5000 ms for the server end to accept the connection.
                        client.Connect(5000);
                        new CommunicationProtocol(client).WriteString("yes");
                    }
                });
                await server.WaitForConnectionAsync();
                var launcher = new CommunicationProtocol(server);
                Assert.Equal("yes", launcher.ReadString());
                await editor;
                Assert.Equal("", launcher.ReadString());
            }
        }
    }
}
