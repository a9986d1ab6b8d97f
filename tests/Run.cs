// Runs the program as README starts it (options, commands on standard input) and reads what it prints;
// seeds and reads the data folder through the game's own SqliteDatabase.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Run
{
    /// <summary>
    /// A fresh folder per Run keeps each test's data apart; tests also run one at a time.
    /// </summary>
    public readonly string Data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    public string Output = string.Empty;

    // 1 run of the program; it fails the test on any "error:" line
    public Run Play(string commands, params string[] options)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
        info.ArgumentList.Add("--data");
        info.ArgumentList.Add(Data);
        foreach (string option in options) info.ArgumentList.Add(option);
        using (Process p = Process.Start(info))
        {
            // "; " separates commands, one per line; the final newline ends the last one.
            p.StandardInput.Write(commands.Replace("; ", "\n") + "\n");
            p.StandardInput.Close();
            // Output holds only the latest Play. It is read to the end before WaitForExit so a
            // full output pipe cannot stall the child.
            Output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }
        Assert.DoesNotContain("error:", Output);
        return this;
    }

    // the lines of the last "show" that start with prefix
    public string[] Shown(string prefix)
    {
        // Throws if the last Play printed no "scene: ", so it needs a "show".
        string last = Output.Substring(Output.LastIndexOf("scene: ", StringComparison.Ordinal));
        return last.Split('\n').Where(l => l.StartsWith(prefix, StringComparison.Ordinal)).ToArray();
    }

    public string Player { get { return Shown("player: ").Single(); } }

    public DataTable Query(string db, string sql)
    {
        // Set before each open so the file is found in this run's folder.
        Application.persistentDataPath = Data;
        return new SqliteDatabase(db).ExecuteQuery(sql);
    }

    public void Sql(string db, string sql)
    {
        Application.persistentDataPath = Data;
        new SqliteDatabase(db).ExecuteNonQuery(sql);
    }
}
