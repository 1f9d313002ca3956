using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Xunit;

namespace ValreNor.Tests
{
    // The console programs run as processes under mono, as their users start them.
    public class ProgramTests
    {
        // The output of a part, in the same configuration as this test build: <part>/src/bin/<configuration>/net48.
        internal static string Output(string part, string exe)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // The test binary sits in bin/<configuration>/<framework>, so the parent directory's
            // name gives the configuration.
            string configuration = dir.Parent.Name;
            while (!Directory.Exists(Path.Combine(dir.FullName, part)))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, part, "src", "bin", configuration, "net48", exe);
        }

        internal static string Mono(string exe, string arguments)
        {
            var start = new ProcessStartInfo("mono", $"\"{exe}\" {arguments}")
            {
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            };
            using (Process process = Process.Start(start))
            {
                // Closing stdin keeps a program that reads input from waiting forever.
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(30000));
                return output;
            }
        }

        [Theory]
        [InlineData("ralredor:x;COM3;5;EMUX", "ralredor:x;COM3;5;EMUX")]
        [InlineData("", null)]
        public async Task LinkerHandsItsArgumentToThePipe(string argument, string received)
        {
            // The pipe server must exist before the linker starts, or the linker would have
            // nothing to connect to.
            using (var pipe = new NamedPipeServerStream("RalredorPipe", PipeDirection.InOut))
            {
                Task<string> linker = Task.Run(() => Mono(Output("002_RalredorLinker", "RalredorLinker.exe"), $"\"{argument}\""));
                // The timeout turns a linker that never connects into a failure instead of a hang.
                await pipe.WaitForConnectionAsync().WaitAsync(TimeSpan.FromSeconds(30));
                using (var reader = new StreamReader(pipe))
                    Assert.Equal(received, await reader.ReadLineAsync());
                await linker;
            }
        }

        [Fact]
        public void SolnoTixTypesTheReadingOfAPress()
        {
            string pedal = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Process.Start("mkfifo", pedal).WaitForExit();
            Task<string> solnoTix = Task.Run(() => Mono(Output("003_SolnoTix", "SolnoTix.exe"), $"\"{pedal}\" 2"));
            // Writing to the FIFO blocks until SolnoTix opens it. The 2 passed above is the
            // instrument number in the typed reading.
            File.WriteAllText(pedal, "12.5\n");
            Assert.Contains("{{}\"t\":[{{}\"i\":2,\"v\" : \"12.5\"{}}]{}}", solnoTix.Result);
            File.Delete(pedal);
        }

        [Fact]
        public void SolnoTixWithoutArgumentsPrintsTheError()
        {
            // Without arguments, the exception text appears on standard output.
            Assert.Contains("System.IndexOutOfRangeException", Mono(Output("003_SolnoTix", "SolnoTix.exe"), ""));
        }
    }
}
