using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Makecode.Tests;

/// <summary>Runs a built makecode.exe under mono from a temporary folder, as its user does.</summary>
sealed class Mono : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("makecode").FullName;

    /// <summary>Copies the built program of <paramref name="project"/> (001_makecode or 002_makecode) into the folder.</summary>
    public Mono(string project, params string[] files)
    {
        // tests/bin/<configuration>/net10.0: the programs are built with the same configuration.
        var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        string built = Path.Combine(output.Parent!.Parent!.Parent!.Parent!.FullName, project, "bin", output.Parent.Name, "net48");
        foreach (string file in files)
            File.Copy(Path.Combine(built, file), Path.Combine(Folder, file));
    }

    public string this[string name] => Path.Combine(Folder, name);

    public string Run(params string[] args)
    {
        var start = new ProcessStartInfo("mono") { RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8, WorkingDirectory = Folder };
        start.ArgumentList.Add(this["makecode.exe"]);
        foreach (string arg in args)
            start.ArgumentList.Add(arg);
        start.Environment["MONO_IOMAP"] = "all";
        start.Environment["LANG"] = "C.UTF-8";
        using var process = Process.Start(start)!;
        string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    public void Dispose() => Directory.Delete(Folder, true);
}
