using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class DataTests
{
    // The program started in GameWorld, as the README starts it, runs every manager's Init on data/ (MainManager.Init
    // as GameMain runs it, a manager a frame) and into the making of the world, and logs no error on the way.
    [Fact]
    public void EveryManagerLoadsItsDataWithoutError()
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "Launcher.dll -st GameWorld --frames 45");
        start.WorkingDirectory = AppContext.BaseDirectory;
        start.RedirectStandardOutput = true;
        start.RedirectStandardError = true;
        using (Process run = Process.Start(start))
        {
            // Stderr is read asynchronously while stdout is read to the end, so neither pipe can
            // fill up and block the child process.
            System.Threading.Tasks.Task<string> err = run.StandardError.ReadToEndAsync();
            string output = run.StandardOutput.ReadToEnd() + err.Result;
            run.WaitForExit();
            // A non-zero exit fails the test even when the log shows no error text.
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Load JobDefs", output);
            Assert.Contains("Load Weathers", output);
            Assert.DoesNotContain("[Err]", output);
            Assert.DoesNotContain("Error:", output);
            Assert.DoesNotContain("Exception", output);
        }
    }
}
