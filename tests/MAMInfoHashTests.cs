/*
 * Tests the MAMInfoHash command-line tool by running it as a separate mono process and checking
 * its exit code and output. Any file it writes is then read back through MAMInfoHasher to confirm
 * that the login and password survive the round trip.
 */
using System;
using System.Diagnostics;
using System.IO;
using MAMInfoHash;
using Xunit;

namespace MultiMAMConfigurationTool.Tests
{
    public class MAMInfoHashTests
    {
        /// <summary>Runs MAMInfoHash.exe under mono as its users do; returns the exit code and what it printed.</summary>
        internal static (int Code, string Output) RunHasher(params string[] args)
        {
            var psi = new ProcessStartInfo("mono") { RedirectStandardOutput = true, UseShellExecute = false };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MAMInfoHash.exe"));
            foreach (var a in args)
                psi.ArgumentList.Add(a);
            using (var p = Process.Start(psi))
            {
                // Standard output is read to the end before waiting for exit, so a full pipe
                // cannot block the child process.
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        [Fact]
        public void WrittenFileReadsBackAsTheSameLoginAndPassword()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
            // The password includes &, < and >, so the round trip also covers characters that are
            // special in XML.
            var (code, output) = RunHasher("1234", "s3cret&<pw>", file);
            Assert.Equal(0, code);
            Assert.Contains(file, output);

            Assert.True(MAMInfoHasher.ReadLoginAndPassword(file, out var login, out var password));
            Assert.Equal(1234, login);
            Assert.Equal("s3cret&<pw>", password);
            File.Delete(file);
        }

        [Fact]
        public void NonIntegerLoginAndWrongArgumentCountsAreRefused()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
            var (code, output) = RunHasher("manager", "pw", file);
            Assert.Equal(1, code);
            Assert.Contains("Invalid login", output);
            Assert.False(File.Exists(file));

            (code, output) = RunHasher();
            Assert.Equal(1, code);
            Assert.Contains("Usage", output);
            // With only test and a file path as arguments, the output must contain Release
            // version.
            Assert.Contains("Release version", RunHasher("test", file).Output);
        }
    }
}
