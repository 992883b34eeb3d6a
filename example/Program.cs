// Starts a ranking screen as its scene would, feeds it the player's input and prints what it shows:
//   dotnet run --project example -- SCREEN EVENT...
// With UNITY_WWW_REDIRECT=FROM=TO set, the ranking server stand-in answers at TO.
using System;
using System.Linq;

if (args.Length == 0) {
    Console.WriteLine("usage: example rankchk|nameinput [name=TEXT|toggle|tap|rankSeniKbn=N|BUTTON]...");
    return 1;
}
var redirect = Environment.GetEnvironmentVariable("UNITY_WWW_REDIRECT")?.Split('=', 2);
var server = redirect?.Length == 2 ? new RankingServer(redirect[1]) : null;

var host = new Host(args[0]);
host.Run();
Console.WriteLine("start: " + host.Show());
foreach (var input in args.Skip(1)) {
    host.Send(input);
    Console.WriteLine(input + ": " + host.Show());
}
server?.Stop();
return 0;
