// Stand-in for the game's backend and Pusher: starts Server and runs until stopped.
var app = GameServer.Server.Build();
await app.StartAsync();
Console.WriteLine("Backend on https://127.0.0.1:8000, Pusher on ws://127.0.0.1:6001");
await app.WaitForShutdownAsync();
