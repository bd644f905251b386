// The start: run.sh METHOD [ARGS...] calls one API method for the instance folder in INSTANCE_DIR
// (default ./instance) and prints its result as JSON.
using Example;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: example/run.sh METHOD [ARGS...]");
    return 2;
}

var host = new PluginHost(Environment.GetEnvironmentVariable("INSTANCE_DIR") ?? "instance");
try
{
    var result = await host.Invoke(args[0], args[1..]);
    Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented, new StringEnumConverter()));
    if (args[0] == "InstallStoreEntry")
    {
        Console.WriteLine($"Application stopped before the install: {host.App.WasStopped}");
    }
    return 0;
}
catch (Exception e)
{
    Console.Error.WriteLine($"{e.GetType().Name}: {e.Message}");
    return 1;
}
