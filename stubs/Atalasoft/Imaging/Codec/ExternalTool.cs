// Part of the Atalasoft DotImage stand-in: runs a Debian command-line tool (poppler, tesseract).
using System;
using System.Diagnostics;
using System.IO;

namespace Atalasoft.Imaging.Codec
{
    internal static class ExternalTool
    {
        /// <summary>Runs a tool and returns its standard output; throws when it fails.</summary>
        internal static string Run(string fileName, string arguments)
        {
            var info = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // tesseract's OpenMP threads contend badly on a small machine: one thread is many times faster.
            info.EnvironmentVariables["OMP_THREAD_LIMIT"] = "1";
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new ImageLoadException($"{fileName} failed ({process.ExitCode}): {error.Result}");
                }
                return output;
            }
        }

        internal static string TempPath(string extension)
        {
            return Path.Combine(Path.GetTempPath(), "atala_" + Guid.NewGuid().ToString("N") + extension);
        }

        internal static void Delete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
