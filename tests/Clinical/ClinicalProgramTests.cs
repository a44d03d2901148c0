using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.Clinical
{
    /// <summary>
    /// talveVoClinical.exe as the App starts it: "console &lt;pipe&gt; &lt;App pid&gt;".
    /// </summary>
    public class ClinicalProgramTests
    {
        static Process Start(string arguments)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "talveVoClinical.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            return Process.Start(info);
        }

        [Fact]
        public void TooFewArgumentsExitWithOne()
        {
            using (var process = Start("console"))
            {
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(1, process.ExitCode);
            }
        }

        [Fact]
        public void WithAPipeNameTheServicePrintsStarted()
        {
            using (var process = Start("console clinical_test_" + Guid.NewGuid().ToString("N") + " " + Process.GetCurrentProcess().Id))
            {
                try
                {
                    var line = process.StandardOutput.ReadLineAsync();
                    Assert.True(line.Wait(60000));
                    Assert.Equal("Started!", line.Result);
                }
                finally
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                        process.WaitForExit(10000);
                    }
                }
            }
        }

        [Fact]
        public void ExitsOnceTheGivenParentHasEnded()
        {
            using (var parent = Process.Start(new ProcessStartInfo("sleep", "4") { UseShellExecute = false }))
            using (var process = Start("console clinical_test_" + Guid.NewGuid().ToString("N") + " " + parent.Id))
            {
                parent.WaitForExit();
                bool exited = process.WaitForExit(20000);
                if (!exited)
                {
                    process.Kill();
                }
                Assert.True(exited);
            }
        }
    }
}
