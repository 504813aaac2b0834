using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using easyHeartRate;
using Facebook;
using Microsoft.Phone.Shell;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace easyHeartRate.Tests
{
    // Each test runs the app as Main does: the shell with the App, commands in, screens out.
    public class AppTests
    {
        static AppTests()
        {
            // Set once, before any test opens a store, so the app's isolated storage lands under
            // the temp folder on platforms where .NET honours XDG_DATA_HOME.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "easyHeartRate.Tests"));
        }

        public AppTests()
        {
            // Every test starts with an empty store: no history, settings or count of starts.
            // Within one test, the store carries over from one Run to the next.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string file in store.GetFileNames())
                {
                    store.DeleteFile(file);
                }
            }
            // Unless a test names a frames file, the lens sees black and no pulse is found.
            Environment.SetEnvironmentVariable("CAMERA_FRAMES", null);
        }

        static string Run(params string[] commands)
        {
            var output = new StringWriter();
            PhoneShell.Run(new App(), new StringReader(string.Join("\n", commands)), output);
            return output.ToString();
        }

        // Runs the commands, then waits half a second at a time until the average heart rate shows: two minutes at most.
        static string Measure(params string[] commands)
        {
            var output = new StringWriter();
            var input = new Queue<string>(commands.Concat(Enumerable.Repeat("wait 0.5", 240)));
            // Returning null ends the shell. Output is checked before each command is handed out,
            // so the last screen is the first one that shows the result.
            PhoneShell.Run(new App(), new Commands(() => input.Count == 0 || output.ToString().Contains("average heart rate") ? null : input.Dequeue()), output);
            return output.ToString();
        }

        class Commands : TextReader
        {
            readonly Func<string> next;

            public Commands(Func<string> next)
            {
                this.next = next;
            }

            public override string ReadLine()
            {
                return next();
            }
        }

        static string[] Screens(string output)
        {
            // Every screen begins with "== Page ==", so screens[k] is the screen printed after the
            // k-th command, with screens[0] the start page.
            return output.Split("== ", StringSplitOptions.RemoveEmptyEntries);
        }

        // A finger on the lens at 75 beats a minute: 24 frames a beat, red rising and falling by 20.
        static string Frames75()
        {
            string frames = Path.Combine(Path.GetTempPath(), "easyHeartRate.frames75.txt");
            // 30 frames a second × 60 s / 75 beats = 24 frames a beat. Sample 24 would equal
            // sample 0, so the camera's looping of the file keeps the wave smooth.
            File.WriteAllLines(frames, Enumerable.Range(0, 24).Select(i => (int)Math.Round(200 + 20 * Math.Sin(2 * Math.PI * i / 24)) + " 30 30"));
            return frames;
        }

        [Fact]
        public void StartShowsMeasureItemAndPivotHidesAppBarOnZones()
        {
            // screens[1] comes after choosing zones, and screens[2] after going back to measure.
            string[] screens = Screens(Run("select pivotController 1", "select pivotController 0"));
            Assert.Equal(new[] { "MainPage ==", "easyHeartRate: <measure> zones", "[previewImage]", "0", "elapsed time: 0(s)", "[btnStart]", "appbar: save | history | share | settings" },
                screens[0].Trim().Split(Environment.NewLine));
            Assert.Contains("easyHeartRate: measure <zones>", screens[1]);
            Assert.DoesNotContain("appbar", screens[1]);
            Assert.Contains("appbar: save", screens[2]);
        }

        [Fact]
        public void ZonesFollowAgeGenderAndRestingRateAndSurviveRestart()
        {
            // screens[3] comes after the resting rate is typed, screens[4] after the first gender
            // tap and screens[5] after the second.
            string[] screens = Screens(Run("select pivotController 1", "type txtAge 30", "type txtHR 60", "tap male", "tap female", "tap male"));
            Assert.Contains("50%\n124\n60%\n136\n70%\n149\n80%\n162\n90%\n175\n100%\n188", screens[3].Replace(Environment.NewLine, "\n"));
            Assert.Contains("50%\n138\n60%\n154\n70%\n169\n80%\n185\n90%\n201\n100%\n217", screens[4].Replace(Environment.NewLine, "\n"));
            Assert.Contains("50%\n124", screens[5].Replace(Environment.NewLine, "\n"));

            // This second Run loads what the first saved. Age 200 is not kept, so the field still
            // shows 30.
            screens = Screens(Run("select pivotController 1", "type txtAge 200"));
            Assert.Contains("txtAge: [30]", screens[1]);
            Assert.Contains("txtHR: [60]", screens[1]);
            Assert.Contains("(o) male", screens[1]);
            Assert.Contains("100%" + Environment.NewLine + "217", screens[1]);
            Assert.Contains("txtAge: [30]", screens[2]);
        }

        [Fact]
        public void TipExplainsRestingHeartRate()
        {
            string output = Run("select pivotController 1", "tap imgTip");
            Assert.Contains("message easyHeartRate: The resting heart rate is a person's heart rate when they are at rest", output);
        }

        [Fact]
        public void MeasuresHeartRateOfFingerOnLens()
        {
            // With black frames, no pulse is detected, so the rate stays 0.
            string[] screens = Screens(Run("tap btnStart", "wait 3", "tap btnStop"));
            Assert.Contains("[btnStop]", screens[1]);
            Assert.Contains("[CameraVisualizer]", screens[1]);
            Assert.Contains("0" + Environment.NewLine + "elapsed time: 0(s)", screens[2]);
            Assert.DoesNotContain("detecting pulse", screens[2]);
            Assert.Contains("[btnStart]", screens[3]);

            Environment.SetEnvironmentVariable("CAMERA_FRAMES", Frames75());
            string output = Measure("tap btnStart");
            int detecting = output.IndexOf("detecting pulse" + Environment.NewLine + "(.)");
            int countdown = output.IndexOf("detecting pulse" + Environment.NewLine + "(8)");
            int measuring = output.IndexOf("measuring" + Environment.NewLine + "(5)");
            int average = output.IndexOf("average heart rate");
            Assert.True(detecting > 0 && countdown > detecting && measuring > countdown && average > measuring, output);
            string[] last = Screens(output).Last().Split(Environment.NewLine);
            // last[4] is the rate line; 75 ± 3 is accepted. last[5] is "elapsed time: N(s)", which
            // splits on ' ' and '(' into "elapsed", "time:", "N", "s)", so [2] is N.
            Assert.InRange(int.Parse(last[4]), 72, 78);
            Assert.InRange(int.Parse(last[5].Split(' ', '(')[2]), 14, 120);

            // The camera runs on for some 1200 frames, and the app stays up until stopped.
            Assert.Contains("[btnStart]", Screens(Run("tap btnStart", "wait 40", "tap btnStop")).Last());
        }

        [Fact]
        public void TrialEndsAfterSixteenStartsAndOffersFullVersion()
        {
            // The store was cleared, so these 16 starts use up the trial without the message.
            string output = Run(Enumerable.Repeat(new[] { "tap btnStart", "tap btnStop" }, 16).SelectMany(tap => tap).ToArray());
            Assert.DoesNotContain("trial version", output);
            // The 17th and 18th starts both meet the message. "cancel" and "ok" are given as
            // answers to it.
            output = Run("tap btnStart", "cancel", "tap btnStart", "ok");
            string expired = "message easyHeartRate: The trial version has been expired. Do you want to get the full version? [ok/cancel]";
            // Two occurrences split the output into three pieces.
            Assert.Equal(3, output.Split(expired).Length);
            // The marketplace opens exactly once, and only after "ok".
            Assert.Single(output.Split("marketplace: the app's page opened").Skip(1));
            Assert.True(output.IndexOf("marketplace") > output.LastIndexOf(expired));
            Assert.DoesNotContain("[btnStop]", output);
        }

        [Fact]
        public void SavesMeasurementWithOrWithoutDescriptionAndCancelWritesNothing()
        {
            // Screens: 1 is the save prompt, 3 comes after the first Save, 5 after the second Save
            // and 7 after Cancel. "Save" and "Cancel" are found by button content.
            string[] screens = Screens(Run("appbar save", "type txtDesc after a run", "tap Save", "appbar save", "tap Save", "appbar save", "tap Cancel"));
            Assert.Contains("-- prompt  --" + Environment.NewLine + "average heart rate" + Environment.NewLine + "txtAHR: [0]", screens[1]);
            Assert.DoesNotContain("-- prompt", screens[3]);
            Assert.DoesNotContain("-- prompt", screens[7]);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var reader = new StreamReader(store.OpenFile("history.txt", FileMode.Open)))
            {
                string[] lines = reader.ReadToEnd().Trim().Split(Environment.NewLine);
                Assert.Equal(2, lines.Length);
                // Each line is date and time, rate and description. Saving with no description
                // writes "No description", and Cancel adds no third line.
                Assert.Matches(@"^\S+ \S+ - 0 - after a run$", lines[0]);
                Assert.Matches(@"^\S+ \S+ - 0 - No description$", lines[1]);
            }
        }

        [Fact]
        public void HistoryListsSavedMeasurementsAndBackReturns()
        {
            // This first Run's save stays in the store for the next Run.
            Run("appbar save", "type txtDesc morning", "tap Save");
            string[] screens = Screens(Run("appbar save", "type txtDesc evening", "tap Save", "appbar history", "back"));
            // screens[4] is the history, in saving order, and screens[5] comes after back.
            Assert.StartsWith("HistoryPage ==", screens[4]);
            Assert.Matches(@"- .* - 0 - morning\r?\n- .* - 0 - evening", screens[4]);
            Assert.StartsWith("MainPage ==", screens[5]);
        }

        [Fact]
        public void ChosenModeIsKeptAndTimesTheMeasurement()
        {
            // Balanced is chosen until another mode is picked. screens[3] comes after going back
            // to the main page.
            string[] screens = Screens(Run("appbar settings", "tap speedy", "back", "appbar settings"));
            Assert.Contains("( ) speedy" + Environment.NewLine + "(o) balanced", screens[1]);
            Assert.Contains("(o) speedy" + Environment.NewLine + "( ) balanced" + Environment.NewLine + "( ) accurate", screens[2]);
            Assert.StartsWith("MainPage ==", screens[3]);
            Assert.Contains("(o) speedy", screens[4]);

            Environment.SetEnvironmentVariable("CAMERA_FRAMES", Frames75());
            // A new Run shows the mode came from the store. Speedy counts down from 5 rather than
            // 8, and its measuring goes from (0) straight to the result.
            string output = Measure("appbar settings", "back", "tap btnStart");
            Assert.Contains("(o) speedy", Screens(output)[1]);
            Assert.Matches(@"detecting pulse\r?\n\(5\)", output);
            Assert.DoesNotContain("(8)", output);
            Assert.Matches(@"measuring \(0\)(?:(?!\(\d\)).)*average heart rate", output.Replace(Environment.NewLine, " "));
        }

        [Fact]
        public void SharesHeartRateOnFacebookAndGoesBack()
        {
            // Listening on port 0 lets the system pick a free port. It is released so FeedServer
            // can listen on it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var facebook = new FeedServer(port);
            facebook.Start();
            Environment.SetEnvironmentVariable("PHONE_WEB", "http://127.0.0.1:" + port);

            // The wait lets the share finish and the app return to the main page. Exactly one post
            // must reach the server.
            string[] screens = Screens(Run("appbar share", "wait 2"));
            Assert.StartsWith("FacebookAuthPage ==", screens[1]);
            Assert.Contains("message easyHeartRate: Your heart rate has been shared on Facebook.", screens[1]);
            Assert.StartsWith("MainPage ==", screens[2]);
            Assert.Matches(@"^My heart rate is 0bpm at \S+ \S+$", Assert.Single(facebook.Posts));
        }
    }
}
