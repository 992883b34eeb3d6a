// Stand-in for the game's ranking server, which can't be had here: it answers rankingNameUpdate.php
// alone, on a loopback address that it is given, and keeps the names in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

public class RankingServer
{
    private readonly HttpListener listener = new HttpListener();
    private readonly Dictionary<int, string> names = new Dictionary<int, string>();

    // prefix: the address to listen at, such as http://127.0.0.1:5080/
    public RankingServer(string prefix)
    {
        listener.Prefixes.Add(prefix);
        listener.Start();
        _ = Serve();
    }

    public void Stop() { listener.Close(); }

    private async Task Serve()
    {
        while (listener.IsListening) {
            HttpListenerContext context;
            try {
                context = await listener.GetContextAsync();
            } catch (Exception) when (!listener.IsListening) {
                return;
            }
            var reply = context.Request.Url.AbsolutePath.EndsWith("/rankingNameUpdate.php") ? UpdateName(context.Request.QueryString) : null;
            context.Response.StatusCode = reply == null ? 404 : 200;
            var bytes = Encoding.UTF8.GetBytes(reply ?? "not found");
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
    }

    // Stores the name under its uid, giving a uid of 0 the next free id, and replies success,UID.
    private string UpdateName(System.Collections.Specialized.NameValueCollection query)
    {
        if (!int.TryParse(query["uid"], out var uid) || query["name"] == null) { return null; }
        lock (names) {
            if (uid == 0) { uid = names.Count == 0 ? 1 : names.Keys.Max() + 1; }
            names[uid] = query["name"];
        }
        Console.WriteLine("RankingServer stored uid " + uid + " name " + query["name"]);
        return "success," + uid;
    }
}
