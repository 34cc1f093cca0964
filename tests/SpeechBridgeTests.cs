using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

public class SpeechBridgeTests
{
    // Starts the program as its host does, reads until the line awaited, then sends the input
    // given, or ends the input when there is none, and returns every line printed.
    private static List<string> Run(string mic, string awaited, string input)
    {
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "SpeechBridge.dll"));
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        info.StandardOutputEncoding = Encoding.UTF8;
        // Cleared first so an inherited variable cannot supply a microphone; with none set,
        // setting the input device throws.
        info.Environment.Remove("SPEECH_BRIDGE_MIC");
        if (mic != null)
        {
            info.Environment["SPEECH_BRIDGE_MIC"] = Path.GetTempFileName();
            File.WriteAllText(info.Environment["SPEECH_BRIDGE_MIC"], mic);
        }
        using var process = Process.Start(info);
        var lines = new List<string>();
        string line;
        // With awaited null nothing is read here, and the input is sent or closed at once.
        while (awaited != null && (line = process.StandardOutput.ReadLine()) != null)
        {
            lines.Add(line);
            if (line == awaited) break;
        }
        if (input != null) process.StandardInput.WriteLine(input);
        else process.StandardInput.Close();
        // Fails the test if the program has not exited within 20 seconds after its input is sent
        // or closed.
        Assert.True(process.WaitForExit(20000));
        lines.AddRange(process.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries));
        return lines;
    }

    [Fact]
    public void StartsListensAndRecognizesUntilStop()
    {
        // The padded, capitalised "Stop" shows the command is accepted with surrounding spaces and
        // mixed case; "café" checks UTF-8 output.
        var lines = Run("0.9 going live\n0.95 café\n", "TEXT:café", "  Stop ");
        Assert.Equal(new[] { "STARTING_OPTIMIZED_SPEECH", "STATUS:LISTENING", "INTERIM:going", "INTERIM:going live",
            "TEXT:going live", "INTERIM:café", "TEXT:café", "STATUS:STOPPED" }, lines);
    }

    [Fact]
    public void DropsOnlyLowConfidenceShortResultsAndNoise()
    {
        // The lone "0.5" line is noise and adds no printed line.
        var lines = Run("0.27 four\n0.28 five\n0.27 sixty\n0.19 one\n0.2 two\n0.19 nine\n0.5\n0.9 end\n", "TEXT:end", "stop");
        Assert.Equal(new[] { "STARTING_OPTIMIZED_SPEECH", "STATUS:LISTENING", "INTERIM:four", "INTERIM:five", "TEXT:five",
            "INTERIM:sixty", "TEXT:sixty", "INTERIM:two", "INTERIM:nine", "INTERIM:end", "TEXT:end", "STATUS:STOPPED" }, lines);
    }

    [Fact]
    public void EndOfInputStops()
    {
        var lines = Run("0.9 hello\n", "TEXT:hello", null);
        Assert.Equal("STATUS:STOPPED", lines[^1]);
    }

    [Fact]
    public void NoMicrophonePrintsErrorThenStopped()
    {
        var lines = Run(null, null, null);
        // The three lines are the start banner, the error, then the stopped status.
        Assert.Equal(3, lines.Count);
        Assert.StartsWith("ERROR:", lines[1]);
        Assert.Equal("STATUS:STOPPED", lines[2]);
    }
}
