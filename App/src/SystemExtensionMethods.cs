/*
 * Extension helpers for inspecting processes: one narrows a process list to the current Windows
 * session, and the other reads a process's command line through a WMI query.
 */
using System.Linq;
using System.Diagnostics;
using System.Management;

namespace App
{
  public static class SystemExtensionMethods
  {
    /// <summary>
    /// Compares session ids, e.g. in session 2 only entries with SessionId 2 are kept, so processes
    /// of other logged-on users are dropped.
    /// </summary>
    public static Process[] MyProcessesOnly(this Process[] aProcesses)
    {
      int myId = Process.GetCurrentProcess().SessionId;
      return aProcesses.Where(p => p.SessionId == myId).ToArray();
    }

    /// <summary>
    /// Returns null when WMI finds no row for the id or its CommandLine property is null.
    /// </summary>
    public static string GetCommandLine(this Process process)
    {
      string cmdLine = null;
      using (var searcher = new ManagementObjectSearcher(
        $"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {process.Id}")
        )
      {
        var enumerator = searcher.Get().GetEnumerator();
        if (enumerator.MoveNext())
        {
          cmdLine = enumerator.Current["CommandLine"]?.ToString();
        }
      }
      if (cmdLine == null)
      {
        // could be 32/64 mismatch... 
        try
        {
          var mm = process.MainModule;
        }
        catch (System.ComponentModel.Win32Exception)
        {
        }
        catch (System.InvalidOperationException)
        {
        }
      }
      return cmdLine;
    }
  }
}
