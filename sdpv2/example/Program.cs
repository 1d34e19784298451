// Loads an SDPv2 native library through SdpV2API, connects with the given params and prints its events.
// Usage: dotnet run --project sdpv2/example -- <full path of the SDPv2 library> <params.json>
using NLog;
using sdpv2.api;
using sdpv2.api.model;

if (args.Length != 2)
{
    Console.Error.WriteLine("Usage: <full path of the SDPv2 library> <params.json>");
    return 2;
}

// The same JSON text is parsed here for printing and later handed unchanged to Connect.
string paramsJson = File.ReadAllText(args[1]);
var connectionParams = SdpV2ConnectionParams.FromJson(paramsJson);
Console.WriteLine($"Address: {connectionParams.GetAddress()}, tenant: {connectionParams.GetTenantId()}");

// Logging is set up before the API is created, so load and subscription messages reach the
// console.
LogManager.Setup().LoadConfiguration(builder => builder.ForLogger().WriteToConsole());
// With a null verification callback, only the fully-qualified path check applies, so args[0] must
// be an absolute path.
var api = new SdpV2API("sdpv2.example", args[0], libraryVerificationCallback: null, LogManager.GetLogger("sdpv2"));
api.OnSDPv2Event += (eventId, eventData) => Console.WriteLine($"Event {eventId}: {eventData}");

bool initialized = await api.Initialize();
Console.WriteLine($"Initialize: {initialized}, available events: {api.AvailableEvents.Count}");
if (!initialized)
    return 1;

Console.WriteLine($"Connect: {await api.Connect(paramsJson, null)}");
Console.WriteLine("Press Enter to disconnect");
// Events keep printing through the handler above while this waits for Enter.
Console.ReadLine();
Console.WriteLine($"Disconnect: {await api.Disconnect(null)}");
Console.WriteLine($"UnInitialize: {await api.UnInitialize()}");
return 0;
