using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

//Test helpers: instances on loopback addresses, and the events they raise as text
internal static class Loopback
{
    static Loopback()
    {
        //Every instance asks checkip.dyndns.org when it is created: the runtime's proxy points that at the stand-in
        Thread Server = new Thread(() => CheckIp.Main(new[] { "47900" }));
        Server.IsBackground = true;
        Server.Start();
        // Set in the static constructor, which runs before the first Peer call, so every instance
        // already uses the proxy.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:47900");
        using (WebClient Client = new WebClient())
        {
            for (int Try = 0; ; Try++)
            {
                try { Client.DownloadString("http://checkip.dyndns.org/"); break; }
                catch (WebException) when (Try < 100) { Thread.Sleep(50); }
            }
        }
    }

    public static AdvancedNetSend Peer(string IP, int Port)
    {
        return new AdvancedNetSend(IPAddress.Parse(IP), Port);
    }

    public static BlockingCollection<string> Record(AdvancedNetSend NetSend)
    {
        BlockingCollection<string> Events = new BlockingCollection<string>();
        NetSend.NewClient += e => Events.Add("NewClient " + e.IP);
        NetSend.ConnectingFailed += e => Events.Add("ConnectingFailed " + e.IP);
        NetSend.ClientDisconnect += e => Events.Add("ClientDisconnect " + e.IP);
        NetSend.MessageRecieved += e => Events.Add("Message " + e.IP + " " + e.Message);
        NetSend.UnknownPackageRecieved += e => Events.Add("Package " + e.IP + " " + e.Typ + " " + e.IntContent + " " + e.StringContent + " " + string.Join(",", e.ByteContent));
        return Events;
    }

    //Waits for the next events (in any order: each is raised on its own thread) and asserts that they are these
    public static void Expect(BlockingCollection<string> Events, params string[] Expected)
    {
        string[] Got = new string[Expected.Length];
        for (int Index = 0; Index < Got.Length; Index++)
        {
            // Each event gets up to 10 seconds.
            Assert.True(Events.TryTake(out Got[Index], 10000), "missing: " + string.Join(" | ", Expected.Except(Got)));
        }
        // Sorting both sides ignores order, but duplicates still count.
        Assert.Equal(Expected.OrderBy(Event => Event), Got.OrderBy(Event => Event));
    }

    public static void ExpectNoMore(BlockingCollection<string> Events)
    {
        string Extra;
        // Only 500 ms is waited, so a later event goes unnoticed.
        Assert.False(Events.TryTake(out Extra, 500), "unexpected: " + Extra);
    }
}
