// Stand-in replacement for the app's server, which is not in the repository: the start command.
//   dotnet run --project stubs/Backend --urls http://127.0.0.1:5080
// The app is pointed at it with MILADOR_API_URL=http://127.0.0.1:5080/api.
using MilaDor.Backend;

var url = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5080";
await using var backend = await BackendServer.Start(url);
Console.WriteLine($"Backend listening: MILADOR_API_URL={backend.ApiUrl} (Ctrl+C stops it)");
await backend.App.WaitForShutdownAsync();
