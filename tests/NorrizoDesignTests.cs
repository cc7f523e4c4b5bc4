/*
 * Tests NORRIZO.Design through Mono's file-based registry. The example program is started as a
 * separate mono process with its own HOME and machine registry folder, and its console output and
 * log file are checked. In this process, the diagnostics key under LocalMachine is rewritten while
 * tracing runs. Lines written through TraceLog are polled until they reach the configured file.
 * Contract's failed checks are matched to their exception types.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NORRIZO.Design;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The registry that these tests set is Mono's, kept in folders of their own: this process's
    /// LocalMachine through MONO_REGISTRY_PATH, set before anything here opens the registry, and the
    /// example's CurrentUser through the HOME it is started with. The machine's registry stays as it was.
    /// </summary>
    public class NorrizoDesignTests
    {
        private const string DiagnosticsKey = "software/microsoft/norrizo/diagnostics";
        /// <summary>
        /// The random suffix gives each run its own folders, so values left by an earlier run
        /// cannot leak into this one.
        /// </summary>
        private static readonly string Temp = Path.Combine(Path.GetTempPath(), "norrizo-tests-" + Guid.NewGuid().ToString("N"));

        static NorrizoDesignTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Temp, "machine"));
        }

        [Fact]
        public void ExamplePrintsTheViolationAndTheErrorLineAndWritesTheTextFileSetUnderHkcuAlone()
        {
            string home = Path.Combine(Temp, "home");
            string log = Path.Combine(Temp, "hkcu.log");
            // TextFile is set only in the example's CurrentUser hive. Its machine hive points at a
            // separate, empty folder, so the log path can come from CurrentUser alone.
            SetValues(Path.Combine(home, ".mono", "registry", "CurrentUser"), "<value name=\"TextFile\" type=\"string\">" + log + "</value>");

            ProcessStartInfo start = new ProcessStartInfo("mono", "NORRIZO.Design.Example.exe");
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Temp, "example-machine");
            string output;
            using (Process example = Process.Start(start))
            {
                // Reading all of standard output before WaitForExit keeps the child from blocking
                // on a full output pipe.
                output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
            }

            Assert.Contains("PreconditionViolationException: value must not be negative, was -1", output);
            // The failed precondition is expected to be traced as an Error line as well as printed
            // by the example.
            Assert.Contains("Error: 0 : Precondition violation, value must not be negative, was -1", output);
            Assert.Contains("Error: 0 : An Error line from the example", output);
            // With no Level value set, the test expects Error lines through and Information lines
            // dropped.
            Assert.DoesNotContain("An Information line", output);
            Assert.Contains("An Error line from the example", Read(log));
        }

        [Fact]
        public void RegistryLevelAndTextFileApplyAndFollowChangesWhileRunning()
        {
            string machine = Path.Combine(Temp, "machine", "LocalMachine");
            string log = Path.Combine(Temp, "hklm.log");
            string textFile = "<value name=\"TextFile\" type=\"string\">" + log + "</value>";

            // The new values are picked up asynchronously, so WaitFor keeps writing the warning
            // until it appears in the file.
            SetValues(machine, "<value name=\"Level\" type=\"int\">7</value>" + textFile);
            WaitFor(() => Written(log, LogEventType.Warning, "warning at level 7"));
            // Written once, without waiting; the test later expects this line to be absent from
            // the file, because at level 7 Information lines are dropped.
            TraceLog.Write(LogEventType.Information, "information at level 7");

            SetValues(machine, "<value name=\"Level\" type=\"int\">15</value>" + textFile);
            // After the change to 15, Information lines are expected to reach the file.
            WaitFor(() => Written(log, LogEventType.Information, "information at level 15"));

            string written = Read(log);
            Assert.DoesNotContain("information at level 7", written);
        }

        [Fact]
        public void ConfigTraceSwitchWatcherWatchesTheConfigurationFilesFolder()
        {
            // Passes as long as creating and closing the watcher does not throw.
            new ConfigTraceSwitchWatcher().Close();
        }

        [Fact]
        public void FailedChecksThrowTheMatchingViolation()
        {
            Contract.Precondition(true, "holds");
            // The extra argument fills {0} in the message.
            Assert.Equal("n was -1", Assert.Throws<PreconditionViolationException>(() => Contract.Precondition(false, "n was {0}", -1)).Message);
            Assert.Throws<PostconditionViolationException>(() => Contract.Postcondition(false, "result"));
            Assert.Throws<InvariantViolationException>(() => Contract.Invariant(false));
            // The expected message joins the two strings with a colon.
            Assert.Equal("bad state:count was 0", Assert.Throws<AssertViolationException>(() => Contract.Assert(false, "bad state", "count was 0")).Message);
        }

        /// <summary>
        /// Writes the diagnostics key's values as Mono keeps them, as another program would.
        /// </summary>
        private static void SetValues(string hive, string values)
        {
            // Mono keeps each key as a lower-case folder holding values.xml, so writing that file
            // changes the key as the watcher sees it.
            string key = Path.Combine(hive, DiagnosticsKey);
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values>" + values + "</values>");
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Up to 100 tries, 100 ms apart, about ten seconds. The final Assert evaluates the
            // condition again, so a success on the last moment still passes.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Writes the line and tells whether it reached the file.
        /// </summary>
        private static bool Written(string file, LogEventType level, string line)
        {
            // Writing on every call means each retry emits the line again until the new level or
            // file takes effect.
            TraceLog.Write(level, line);
            return File.Exists(file) && Read(file).Contains(line);
        }

        private static string Read(string file)
        {
            // FileShare.ReadWrite allows the read while TraceLog's listener still holds the file
            // open for writing.
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
