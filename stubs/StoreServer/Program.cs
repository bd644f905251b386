// Serves the four store stand-ins until stopped: dotnet run --project stubs/StoreServer [URL]
StoreServer.StoreServer.Start(args.FirstOrDefault() ?? "http://127.0.0.1:5380").WaitForShutdown();
