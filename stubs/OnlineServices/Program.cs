// Starts the online services stand-in by hand: dotnet run --project stubs/OnlineServices -- FOLDER [PORT [KEY:SECRET ...]]
// (each KEY:SECRET registers an app, as its OAuth consumer key and secret)
using System;
using System.Linq;
using System.Threading;
using OnlineServices;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: FOLDER [PORT [KEY:SECRET ...]]");
    return 1;
}
using (var server = new OnlineServicesServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 5080))
{
    foreach (string app in args.Skip(2))
    {
        server.RegisterApp(app.Split(':')[0], app.Substring(app.IndexOf(':') + 1));
    }
    server.Start();
    Console.WriteLine("Serving " + args[0] + " at " + server.BaseUrl + " (set METADATAPROVIDER_SERVICES_URL to it); Ctrl+C stops.");
    var stop = new ManualResetEventSlim();
    Console.CancelKeyPress += (s, e) =>
    {
        e.Cancel = true;
        stop.Set();
    };
    stop.Wait();
}
return 0;
