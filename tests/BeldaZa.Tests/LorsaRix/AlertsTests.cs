/*
 * Tests the static Alerts class: which message box gets each alert, what happens with no box, how
 * LogLevel filters the log file, and how the log file is set and rolled over. Alerts is shared by
 * the whole process, so AlertsSandbox saves every setting it touches, sends the log to a temp
 * folder and records shown messages in Shown. Its Dispose puts the old values back and deletes the
 * folder. AlertsTests inherits it, so each test runs in a fresh sandbox.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LorsaRix.MelveRio;
using Xunit;

namespace BeldaZa.Tests.LorsaRix
{
    /// <summary>Points the static Alerts at a temp log file and restores every setting it changes.</summary>
    public class AlertsSandbox : IDisposable
    {
        /// <summary>
        /// The private static field behind LogFile, reached by reflection so Dispose can restore
        /// the old path without calling the setter.
        /// </summary>
        static readonly FieldInfo logFileField = typeof(Alerts).GetField("logFile", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// The old values are captured as field initializers, before the constructor changes them.
        /// </summary>
        readonly string oldLogFile = Alerts.LogFile, oldAppName = Alerts.AppName;
        readonly Alerts.LogLevels oldLevel = Alerts.LogLevel;
        readonly bool oldDebug = Alerts.DebugMode;
        readonly int oldMax = Alerts.MaxFileSize;
        protected readonly string Dir = Directory.CreateTempSubdirectory("lrx").FullName;
        protected readonly List<(string Text, string Title, AlertTypes Type)> Shown = new List<(string, string, AlertTypes)>();

        public AlertsSandbox()
        {
            // Setting LogFile also names the app after the file, which is why the titles below
            // read "Test".
            Alerts.LogFile = Path.Combine(Dir, "Test.log");
            Alerts.LogLevel = Alerts.LogLevels.ERROR;
            Alerts.DebugMode = false;
            // The box records each call and answers true, so Ask returns true.
            Alerts.SetMessageBox((text, title, type) => { Shown.Add((text, title, type)); return true; });
        }

        protected string LogText => File.ReadAllText(Alerts.LogFile);

        public void Dispose()
        {
            Alerts.SetMessageBox(null);
            logFileField.SetValue(null, oldLogFile); // the setter would create the default file
            Alerts.AppName = oldAppName;
            Alerts.LogLevel = oldLevel;
            Alerts.DebugMode = oldDebug;
            Alerts.MaxFileSize = oldMax;
            Directory.Delete(Dir, true);
        }
    }

    public class AlertsTests : AlertsSandbox
    {
        [Fact]
        public void MessagesGoToTheRegisteredBoxWithTheirType()
        {
            Alerts.Info("i");
            // A warning built from an exception shows the outer and inner messages on separate
            // lines.
            Alerts.Warning(new Exception("outer", new Exception("inner")));
            Alerts.Error("e");
            Alerts.Debug("hidden"); // shown only in DebugMode
            Assert.True(Alerts.Ask("q?"));
            Alerts.DebugMode = true;
            // Debug alerts get " - Debug" added to the title.
            Alerts.Debug("shown");

            Assert.Equal(new[] { ("i", "Test", AlertTypes.INFO), ("outer" + Environment.NewLine + "inner", "Test", AlertTypes.WARNING),
                                 ("e", "Test", AlertTypes.ERROR), ("q?", "Test", AlertTypes.QUESTION), ("shown", "Test - Debug", AlertTypes.DEBUG) }, Shown);
        }

        [Fact]
        public void WithoutABoxMessagesBubbleAndAskThrows()
        {
            // With no box set, Info goes to the OnMsgBoxRequest handlers instead, while Ask throws
            // InvalidOperationException.
            Alerts.SetMessageBox(null);
            var got = new List<string>();
            System.Threading.Tasks.Task Handler(string text, string title) { got.Add(text); return System.Threading.Tasks.Task.CompletedTask; }
            Alerts.OnMsgBoxRequest += Handler;
            try
            {
                Alerts.Info("bubbled");
                Assert.Throws<InvalidOperationException>(() => Alerts.Ask("q?"));
            }
            finally { Alerts.OnMsgBoxRequest -= Handler; }
            Assert.Equal(new[] { "bubbled" }, got);
        }

        /// <summary>
        /// NONE writes nothing and info needs ALL, but debug messages are logged at every other
        /// level, even ERROR.
        /// </summary>
        [Theory]
        [InlineData(Alerts.LogLevels.NONE, false, false, false, false)]
        [InlineData(Alerts.LogLevels.ERROR, true, false, false, true)]
        [InlineData(Alerts.LogLevels.WARNING, true, true, false, true)]
        [InlineData(Alerts.LogLevels.ALL, true, true, true, true)]
        public void LogFileGetsWhatTheLevelAllows(Alerts.LogLevels level, bool error, bool warning, bool info, bool debug)
        {
            Alerts.LogLevel = level;
            Alerts.Error("err-msg");
            Alerts.Warning("warn-msg");
            // skipLog: true keeps a message out of the log whatever the level.
            Alerts.Warning("skipped-msg", skipLog: true);
            Alerts.Info("info-msg");
            Alerts.Debug("debug-msg");

            var log = LogText;
            // Each entry has a header line, with the message on the next line after a tab.
            Assert.Equal(error, log.Contains("ERROR" + Environment.NewLine + "\terr-msg"));
            Assert.Equal(warning, log.Contains("Warning" + Environment.NewLine + "\twarn-msg"));
            Assert.Equal(info, log.Contains("info-msg"));
            Assert.Equal(debug, log.Contains("DEBUG MESSAGE" + Environment.NewLine + "\tdebug-msg"));
            Assert.DoesNotContain("skipped-msg", log);
        }

        [Fact]
        public void LogFileNeedsAFullPathAndIsRolledOverWhenTooBig()
        {
            // A bare file name with no folder is refused with JalreZoException.
            Assert.Throws<JalreZoException>(() => Alerts.LogFile = "bare.log");
            Alerts.LogFile = Path.Combine(Dir, "sub", "App.log"); // creates folder and file, names the app
            Assert.True(File.Exists(Alerts.LogFile));
            Assert.Equal("App", Alerts.AppName);

            // With a 10 byte limit, the log holding "first" is already over the limit when
            // "second" is written. It is moved aside and a new log started, leaving two files in
            // the folder.
            Alerts.MaxFileSize = 10;
            Alerts.Error("first");
            Alerts.Error("second"); // the log is over the limit: it is moved aside first
            Assert.DoesNotContain("first", LogText);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(Dir, "sub")).Length);
        }
    }
}
