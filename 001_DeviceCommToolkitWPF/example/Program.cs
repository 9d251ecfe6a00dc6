using DeviceCommToolkit.WPF.Commons;
using DeviceCommToolkit.WPF.Services.DeviceConnection;
using VallerixCommand.Core.Commands.PF200;
using VallerixCommand.Core.Device.PF200;
using VallerixCommand.Core.Exceptions;
using VallerixCommand.Core.Models;

// Connects to a PF200 meter over USB HID, prints its clock and memory, and disconnects.
// Without a meter, set PF200_STANDIN to a state file such as pf200-standin.json beside this file.
var timeout = TimeSpan.FromSeconds(5);
var deviceConnect = new DeviceConnectServices(DeviceType.USB.PF200);
var parsing = new PF200Parsing();
deviceConnect.OnRead += parsing.Read;
deviceConnect.OnError += errorCode => Console.WriteLine($"Error {errorCode}");

var connected = new TaskCompletionSource<bool>();
deviceConnect.OnConnect += connected.SetResult;
deviceConnect.Connect(0x5500, 0x04B4);
if (!await connected.Task.WaitAsync(timeout))
{
    Console.WriteLine("PF200 not connected");
    return 1;
}

Command clock = await Ask(Read.Clock);
try
{
    Console.WriteLine($"Clock: {parsing.GetClock(clock)}");
}
catch (ParsingException e)
{
    Console.WriteLine($"Clock: not set (error {e.ErrorCode})");
}

Command memory = await Ask(Read.Memory);
if (memory.CommandCode != 47)
    Console.WriteLine("Memory: empty");
else
    foreach (Record record in parsing.GetRecords(memory))
        Console.WriteLine($"{record.DateTime:yyyy-MM-dd HH:mm}  PEF {record.PEF} L/min  FEV1 {record.FEV1:0.00} L");

var disconnected = new TaskCompletionSource<bool>();
deviceConnect.OnDisconnect += disconnected.SetResult;
deviceConnect.Disconnect();
await disconnected.Task.WaitAsync(timeout);
return 0;

// Sends one command and waits for the meter's reply.
async Task<Command> Ask(byte[] command)
{
    var reply = new TaskCompletionSource<Command>();
    parsing.OnParsing += reply.SetResult;
    try
    {
        deviceConnect.Send(parsing.Packet(command));
        return await reply.Task.WaitAsync(timeout);
    }
    finally
    {
        parsing.OnParsing -= reply.SetResult;
    }
}
