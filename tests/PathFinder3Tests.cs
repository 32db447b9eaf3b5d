/*
 * Drives the desktop models against the devices of the shared DeviceFixture: DevicesModel.Inst
 * searches, a selection makes it read that device's configuration, and the tests then write
 * networks, factory fields and configuration files and check them on the fixture's per-device
 * records. All tests use the same static DevicesModel.Inst and ApplicationModel.Inst, so
 * selection, Config and checked devices carry over from one test to the next. That is why tests
 * clear Config, uncheck devices or restore addresses themselves. Search runs inside UiLoop so its
 * continuations come back to the calling thread, as they would on a UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PathFinder3.Data;
using PathFinder3.Models;
using PathFinderSDK.Data;
using Ralvinex.Tracer;
using Xunit;

namespace Vision.Tests
{
    /// <summary>PathFinder3's models (the WPF views do not run here).</summary>
    [Collection("Devices")]
    public class PathFinder3Tests
    {
        readonly DeviceFixture devices;

        public PathFinder3Tests(DeviceFixture devices)
        {
            this.devices = devices;
        }

        static DevicesModel Model => DevicesModel.Inst;

        /// <summary>Runs an async job as a UI thread does: its continuations come back to this thread.</summary>
        sealed class UiLoop : SynchronizationContext
        {
            readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

            /// <summary>
            /// Installs the loop as the current context, starts the job, then runs queued callbacks
            /// on this thread until the job's task ends; the previous context comes back even if a
            /// callback throws.
            /// </summary>
            public static void Run(Func<Task> job)
            {
                var loop = new UiLoop();
                var old = Current;
                SetSynchronizationContext(loop);
                try
                {
                    // The continuation runs on the default scheduler, not on this loop, so it can
                    // close the queue while this thread waits in the foreach, which would
                    // otherwise never end. It fires whether the job succeeds or faults, so Run
                    // itself reports no failure.
                    job().ContinueWith(t => loop.queue.CompleteAdding(), TaskScheduler.Default);
                    foreach (var action in loop.queue.GetConsumingEnumerable()) action();
                }
                finally { SetSynchronizationContext(old); }
            }
        }

        static DeviceEntry Found(string ip)
        {
            UiLoop.Run(Model.Search);
            return Model.Devices.Single(d => d.Ip == ip);
        }

        /// <summary>Selects the device and waits for the configuration its selection reads.</summary>
        static void Select(DeviceEntry device)
        {
            // Cleared first so the wait below can tell the new configuration from one a previous
            // selection left.
            Model.Config = null;
            Model.SelectedDevice = device;
            // Polls up to 100 times at 100 ms, about 10 s, for the read the selection starts; if
            // none arrives, the next line fails on a null Config.
            for (int i = 0; i < 100 && Model.Config == null; i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal(device.Ip, Model.Config.Device.Ip);
        }

        [Fact]
        public void SearchListsTheDevicesAndSelectionReadsTheConfiguration()
        {
            var names = new List<string>();
            // filteredOn stays 0 unless Filtered is raised, so it cannot match caller by chance.
            int caller = Thread.CurrentThread.ManagedThreadId, filteredOn = 0;
            Model.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            Model.PropertyChanged += (s, e) => { if (e.PropertyName == "Filtered") filteredOn = Thread.CurrentThread.ManagedThreadId; };
            var device = Found(DeviceFixture.Core);
            Select(device);

            Assert.Equal(4, Model.Devices.Count);
            Assert.Equal(DeviceFixture.Core, Model.Config.Device.Ip);
            Assert.Equal("eth0", Model.SelectedNetwork.Name);
            Assert.Contains("Image version: 2.1.0", Model.DeviceInfoList.Select(x => x.ToString()));
            Assert.Contains("Filtered", names);
            // the view re-sorts its grid on "Filtered": it must come on the thread that searched
            Assert.Equal(caller, filteredOn);
            Assert.Contains("SelectedNautilus", names);
        }

        [Fact]
        public void TheFactoryTabHasItsFieldsForAConfigurationReadBeforeItShows()
        {
            // The selection must finish first, since the tab builds its fields from Model.Config.
            Select(Found(DeviceFixture.Core));
            var tab = new PathFinder3.Views.Tasks.FactoryTaskViewModel();
            Assert.True(tab.Loaded());
            tab.Allows["BoardSerial"].Value = true;
            // coming back to the tab keeps what the operator checked
            Assert.True(tab.Loaded());
            Assert.True(tab.Allows["BoardSerial"].Value);
        }

        [Fact]
        public void NetworksOfTheCheckedDevicesAreNumberedFromTheBaseIp()
        {
            // Clears checks an earlier test may have left on the shared model, so only the two
            // devices below get numbered.
            foreach (var d in Model.Devices) d.Selected = false;
            Select(Found(DeviceFixture.NoColonMac));
            Model.SelectedNetwork.NetMask = "255.255.255.0";
            Model.SelectedNetwork.Gateway = "127.0.0.254";
            var first = Model.Devices.Single(d => d.Ip == DeviceFixture.NoColonMac);
            var second = Model.Devices.Single(d => d.Ip == DeviceFixture.Other);
            first.Selected = second.Selected = true;

            Model.UpdateNetworks("127.0.1.10").Wait();

            // numbered in list order
            var order = Model.Devices.Where(d => d.Selected).Select(d => devices.Device(d.Ip)).ToList();
            try
            {
                Assert.Equal(new[] { "127.0.1.10", "127.0.1.11" }, order.Select(d => d.Get("eth0.ip")));
                Assert.All(order, d => Assert.Equal("255.255.255.0", d.Get("eth0.netmask")));
                Assert.All(order, d => Assert.Equal("127.0.0.254", d.Get("eth0.gateway")));
            }
            finally
            {
                // Puts each device's eth0.ip back to its own address, so later tests see the
                // address they expect.
                foreach (var d in order) d.Set("eth0.ip", d.Ip);
            }
            first.Selected = second.Selected = false;
        }

        [Fact]
        public void OnlyTheCheckedFactoryFieldsAreWritten()
        {
            Select(Found(DeviceFixture.Core));
            // Edits go on a clone, so they reach the device only through UpdateFactorySettings.
            var factory = Model.Config.Factory.Clone();
            factory.BoardSerial = 777;
            factory.BoardCode = 999;
            factory.Heads[0].SensorCode = 42;
            factory.Heads[0].Width = 1;

            // Only BoardSerial and Head0_SensorCode are named, so BoardCode 999 and Width 1 stay
            // unwritten and the device keeps 120 and 640.
            Model.UpdateFactorySettings(factory, false, new[] { "BoardSerial", "Head0_SensorCode" }).Wait();

            var device = devices.Device(DeviceFixture.Core);
            Assert.Equal("777", device.Get("factory.BoardSerial"));
            Assert.Equal("42", device.Get("factory.Head0.SensorCode"));
            Assert.Equal("120", device.Get("factory.BoardCode"));
            Assert.Equal("640", device.Get("factory.Head0.Width"));
            Assert.Equal(777u, Model.Config.Factory.BoardSerial);
        }

        [Fact]
        public void AConfigurationFileIsLoadedAndUploadedOverNtcp()
        {
            string file = Path.Combine(devices.DataRoot, "set.json");
            // A JSON array of Name and Content objects; the first file becomes SelectedFile.
            File.WriteAllText(file, "[{\"Name\":\"app.ini\",\"Content\":\"[app]\\nspeed=1\"},{\"Name\":\"cam.ini\",\"Content\":\"gain=2\"}]");
            Assert.True(Model.LoadConfigurationFromFile(file));
            Assert.Equal(new[] { "app.ini", "cam.ini" }, Model.Configurations.Select(f => f.Name));
            Assert.Equal("app.ini", Model.SelectedFile.Name);
            Assert.False(Model.LoadConfigurationFromFile(Path.Combine(devices.DataRoot, "none.json")));

            Select(Found(DeviceFixture.CoreNoDemo));
            Model.SelectedFile.Content = "[app]\nspeed=5";
            // Writes the selected file's edited content to the selected device, where the fixture
            // keeps it under the file's name.
            Model.SaveConfiguration();

            Assert.Equal("[app]\nspeed=5", File.ReadAllText(devices.Device(DeviceFixture.CoreNoDemo).FilePath("app.ini")));
        }

        [Fact]
        public void ConfirmationsAndTraceCounters()
        {
            var app = ApplicationModel.Inst;
            var raised = new List<string>();
            app.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            app.AskConfirmation("CTX", "Sure ?");
            Assert.True(app.Confirming);
            app.ConfirmOk();
            Assert.False(app.Confirming);
            Assert.Equal("CTX", app.ConfirmationContext);
            Assert.Contains("ConfirmOK", raised);

            // Reset first, since the static tracer has already counted traces from earlier tests.
            app.ResetTraceCounters();
            TraceX.TraceError("e");
            TraceX.TraceWarning("w");
            TraceX.TraceInfo("i");
            TraceX.TraceIn("not counted");
            Assert.Equal(new[] { 1, 1, 1 }, new[] { app.ErrorCount, app.WarningCount, app.InfoCount });
        }
    }
}
