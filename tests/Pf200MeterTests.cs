/*
 * End-to-end PF200 tests. Each writes a JSON device state to a temp file, points PF200_STANDIN at
 * it, connects at 0x5500/0x04B4, and sends commands framed by PF200Parsing; replies come back
 * through OnRead, Read and OnParsing. Most tests use the Meter helper, which wires
 * DeviceConnectServices to PF200Parsing as PF200Services does. Others drive DeviceConnectServices
 * or a constructor-less PF200Services directly. Because the environment variable is process-wide,
 * the class sits in a collection that runs without parallelism.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using DeviceCommToolkit.WPF.Commons;
using DeviceCommToolkit.WPF.Services.DeviceConnection;
using PelraRen.WPF.Services.PF200;
using VallerixCommand.Core.Commands.PF200;
using VallerixCommand.Core.Device.PF200;
using VallerixCommand.Core.Exceptions;
using VallerixCommand.Core.Models;
using Xunit;

namespace Tests
{
    /// <summary>
    /// These tests set the process-wide PF200_STANDIN, so they run alone, after every other test.
    /// </summary>
    [CollectionDefinition("PF200 stand-in", DisableParallelization = true)]
    public class Pf200StandInCollection
    {
    }

    /// <summary>
    /// The PF200 through DeviceConnectServices, USBConnect, the HID replacement and the meter
    /// stand-in, with PF200Parsing joined to them as PF200Services joins them.
    /// </summary>
    [Collection("PF200 stand-in")]
    public class Pf200MeterTests
    {
        /// <summary>
        /// The starting device state: a clock, a best value of 450 and two records. The read tests
        /// expect these exact values back.
        /// </summary>
        private const string State = """
            { "clock": "2026-12-13T09:30:00", "bestValue": 450,
              "records": [ { "time": "2026-12-01T08:15:00", "pef": 420, "fev1": 3.12 },
                           { "time": "2026-12-02T20:05:00", "pef": 505, "fev1": 2.87 } ] }
            """;

        [Fact]
        public async Task ReadClock_GivesTheStateClockRunningOn()
        {
            DateTime clock = await WithMeter(State, async meter => new PF200Parsing().GetClock(await meter.Ask(Read.Clock)));

            // The clock is checked against a one-minute window, not for equality, because the
            // meter's clock runs on from the state value while the test runs.
            Assert.InRange(clock, new DateTime(2026, 12, 13, 9, 30, 0), new DateTime(2026, 12, 13, 9, 31, 0));
        }

        [Fact]
        public async Task WriteClock_ThenReadClock_GivesTheClockSet()
        {
            var set = new DateTime(2027, 3, 4, 5, 6, 7);

            DateTime clock = await WithMeter(State, async meter =>
            {
                await meter.Ask(Write.Clock(set));
                return new PF200Parsing().GetClock(await meter.Ask(Read.Clock));
            });

            // The same one-minute window applies after a write: the read must start from the value
            // just set, not from the state file's clock.
            Assert.InRange(clock, set, set.AddMinutes(1));
        }

        [Fact]
        public async Task ReadMemory_GivesTheStateRecords()
        {
            var records = await WithMeter(State, async meter => new PF200Parsing().GetRecords(await meter.Ask(Read.Memory)));

            Assert.Equal([new DateTime(2026, 12, 1, 8, 15, 0), new DateTime(2026, 12, 2, 20, 5, 0)], records.Select(r => r.DateTime));
            Assert.Equal([420, 505], records.Select(r => r.PEF));
            Assert.Equal([3.12, 2.87], records.Select(r => r.FEV1));
        }

        [Fact]
        public async Task WriteBestValue_ThenReadBestValue_GivesTheValueWritten()
        {
            int bestValue = await WithMeter(State, async meter =>
            {
                await meter.Ask(Write.BestValue(510));
                return new PF200Parsing().GetBestValue(await meter.Ask(Read.BestValue));
            });

            Assert.Equal(510, bestValue);
        }

        [Fact]
        public async Task ClearMemory_ThenReadMemory_AnswersNoRecords()
        {
            Command command = await WithMeter(State, async meter =>
            {
                await meter.Ask(Clear.Memory);
                return await meter.Ask(Read.Memory);
            });

            // The test treats any reply code other than 47 to a memory read after clearing as the
            // meter answering with no records.
            Assert.NotEqual(47, command.CommandCode);
        }

        [Fact]
        public async Task ReadClock_NeverSet_GetClockThrows501002()
        {
            // A null clock in the state gives a meter whose clock was never set. The read still
            // produces a reply, but GetClock rejects it with 501002.
            Command command = await WithMeter("""{ "clock": null, "bestValue": 450, "records": [] }""", meter => meter.Ask(Read.Clock));

            var ex = Assert.Throws<ParsingException>(() => new PF200Parsing().GetClock(command));
            Assert.Equal(501002, ex.ErrorCode);
        }

        [Fact]
        public async Task ConnectAgain_AfterAFailedConnect_RaisesEachEventOnce()
        {
            var events = new List<string>();
            await WithStandIn(State, async () =>
            {
                var services = new DeviceConnectServices(DeviceType.USB.PF200);
                // RunContinuationsAsynchronously stops TrySetResult from running the test's
                // continuation inline on the thread that raised the event.
                var failed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                var connected = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                var disconnected = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                // Events can fire from the connection's own threads, so the shared list is locked.
                // A status of false completes failed; true completes connected.
                services.OnConnect += status => { lock (events) events.Add($"connect {status}"); (status ? connected : failed).TrySetResult(); };
                services.OnDisconnect += status => { lock (events) events.Add($"disconnect {status}"); disconnected.TrySetResult(); };

                services.Connect(0x5678, 0x1234);
                await failed.Task.WaitAsync(TimeSpan.FromSeconds(10));
                // The same DeviceConnectServices object is reused after a failed connect, to check
                // that no handler or event from the failed attempt is raised again.
                services.Connect(0x5500, 0x04B4);
                await connected.Task.WaitAsync(TimeSpan.FromSeconds(10));
                services.Disconnect();
                await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(10));
                // The pause lets any duplicate or late event arrive before the exact list is
                // compared.
                await Task.Delay(200);
                return 0;
            });

            Assert.Equal(["connect False", "connect True", "disconnect True"], events);
        }

        [Fact]
        public async Task Pf200Services_WithNoOnParsingSubscriber_SendCommandAsyncGivesTheReply()
        {
            DateTime clock = await WithStandIn(State, async () =>
            {
                PF200Services services = await ConnectPf200Services();
                try
                {
                    return new PF200Parsing().GetClock(await services.SendCommandAsync(Read.Clock));
                }
                finally
                {
                    // The connection is dropped through the private _deviceConnect field because
                    // the services object is built without its window. Disconnecting in finally
                    // leaves the device free for the next test.
                    Field<DeviceConnectServices>(services, "_deviceConnect").Disconnect();
                }
            });

            Assert.InRange(clock, new DateTime(2026, 12, 13, 9, 30, 0), new DateTime(2026, 12, 13, 9, 31, 0));
        }

        [Fact]
        public async Task Pf200Services_DisconnectWhileACommandWaits_FailsItAndTakesCommandsAfterReconnect()
        {
            await WithStandIn(State, async () =>
            {
                PF200Services services = await ConnectPf200Services();
                // The meter answers no command 0x7F, so the command still waits when the link drops.
                Task<Command> waiting = services.SendCommandAsync([0x7F], readTimeoutMs: 300);
                // Dropping the link while the 300 ms read is still pending must fail the waiting
                // task with AppException 52101, not leave it hanging. The 5-second WaitAsync
                // bounds the wait.
                Field<DeviceConnectServices>(services, "_deviceConnect").Disconnect();

                var ex = await Assert.ThrowsAsync<PelraRen.WPF.Commons.AppException>(() => waiting.WaitAsync(TimeSpan.FromSeconds(5)));
                Assert.Equal(52101, ex.ErrorCode);

                // Reconnecting the same instance checks that a failed command leaves it able to
                // send again. A reply with code 0x20 to Read.Clock shows the next command is
                // answered.
                await ConnectPf200Services(services);
                try
                {
                    Assert.Equal(0x20, (await services.SendCommandAsync(Read.Clock)).CommandCode);
                }
                finally
                {
                    Field<DeviceConnectServices>(services, "_deviceConnect").Disconnect();
                }
                return 0;
            });
        }

        /// <summary>
        /// PF200Services without the window that its constructor hooks: connected as its start-up
        /// connect does it, to the first listed device, the PF200 stand-in.
        /// </summary>
        private static async Task<PF200Services> ConnectPf200Services(PF200Services? services = null)
        {
            // GetUninitializedObject creates the object without running its constructor, so no
            // window is hooked. Fields get their default values, and events start with no
            // subscribers.
            services ??= (PF200Services)RuntimeHelpers.GetUninitializedObject(typeof(PF200Services));
            var connected = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action<bool> onConnect = status => connected.TrySetResult(status);
            services.OnConnect += onConnect;
            // The private Connect is invoked by reflection with the first USB entry of DeviceList,
            // the same argument its start-up connect uses.
            typeof(PF200Services).GetMethod("Connect", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(services, [PelraRen.WPF.Commons.DeviceList.Usb[0]]);
            Assert.True(await connected.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            // The handler is removed so that calling this again on the same instance, as the
            // reconnect test does, does not stack handlers on OnConnect.
            services.OnConnect -= onConnect;
            return services;
        }

        private static T Field<T>(object owner, string name)
        {
            // Reads a private instance field by name. A wrong name or a null value fails at the
            // null-forgiving operator or the cast, not with a clear message.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner)!;
        }

        /// <summary>
        /// Writes the state file, points PF200_STANDIN at it, runs the test, then clears both.
        /// </summary>
        private static async Task<T> WithStandIn<T>(string state, Func<Task<T>> test)
        {
            // GetTempFileName creates a unique empty file, which is then overwritten with the
            // state, so parallel processes do not clash on a name.
            string stateFile = Path.GetTempFileName();
            File.WriteAllText(stateFile, state);
            Environment.SetEnvironmentVariable("PF200_STANDIN", stateFile);
            try
            {
                return await test();
            }
            finally
            {
                // Clearing the variable before deleting the file means no later connection can
                // find a path to a missing file.
                Environment.SetEnvironmentVariable("PF200_STANDIN", null);
                File.Delete(stateFile);
            }
        }

        /// <summary>
        /// Connects a meter on the stand-in, runs the test, disconnects.
        /// </summary>
        private static Task<T> WithMeter<T>(string state, Func<Meter, Task<T>> test)
        {
            return WithStandIn(state, async () =>
            {
                // A fresh Meter for each test gives a new DeviceConnectServices and PF200Parsing,
                // so no parser buffer or handler carries over.
                var meter = new Meter();
                try
                {
                    await meter.Connect();
                    return await test(meter);
                }
                finally
                {
                    // Disconnect runs even when the test body fails, so the device is released
                    // before the state file is deleted.
                    await meter.Disconnect();
                }
            });
        }

        /// <summary>
        /// The PF200 joined as PF200Services joins it: OnRead to PF200Parsing.Read, commands sent
        /// as PF200Parsing.Packet(command), replies from OnParsing.
        /// </summary>
        private class Meter
        {
            /// <summary>
            /// Five seconds bounds each connect, disconnect and reply wait. A missed event becomes
            /// a TimeoutException, not a hang.
            /// </summary>
            private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
            private readonly DeviceConnectServices _deviceConnect = new(DeviceType.USB.PF200);
            private readonly PF200Parsing _parsing = new();

            public Meter()
            {
                // Every received chunk goes straight into the parser, which reassembles frames and
                // raises OnParsing for each complete one.
                _deviceConnect.OnRead += _parsing.Read;
            }

            public async Task Connect()
            {
                var connected = new TaskCompletionSource<bool>();
                // Each call adds a new handler. A Meter connects only once, so they do not pile
                // up.
                _deviceConnect.OnConnect += status => connected.TrySetResult(status);
                _deviceConnect.Connect(0x5500, 0x04B4);
                Assert.True(await connected.Task.WaitAsync(Timeout));
            }

            public async Task Disconnect()
            {
                var disconnected = new TaskCompletionSource<bool>();
                _deviceConnect.OnDisconnect += status => disconnected.TrySetResult(status);
                _deviceConnect.Disconnect();
                await disconnected.Task.WaitAsync(Timeout);
            }

            public async Task<Command> Ask(byte[] command)
            {
                var reply = new TaskCompletionSource<Command>();
                // The first parsed frame completes the reply, whatever its command code. The
                // caller checks the code or lets the PF200Parsing getters reject it.
                void OnParsing(Command parsed) => reply.TrySetResult(parsed);
                _parsing.OnParsing += OnParsing;
                try
                {
                    // The handler is attached before Send, so a reply that arrives quickly is not
                    // missed.
                    _deviceConnect.Send(_parsing.Packet(command));
                    return await reply.Task.WaitAsync(Timeout);
                }
                finally
                {
                    // Unsubscribing in finally, even on timeout, keeps a late frame from
                    // completing a task that belongs to an earlier Ask.
                    _parsing.OnParsing -= OnParsing;
                }
            }
        }
    }
}
