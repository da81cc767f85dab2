/*
 * Drives real instances over loopback TCP to check how peers join, leave and get messages, using
 * the event text recorded by the Loopback helpers. A peer that connects must be connected back to,
 * so either side can send at once. Each test has its own port, and peers within a test differ only
 * by loopback address, so tests running at the same time don't collide.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static Loopback;

public class ConnectionTests
{
    [Fact]
    public void PeersConnectBackAndMessagesReachAllOrOne()
    {
        AdvancedNetSend A = Peer("127.0.0.1", 47001), B = Peer("127.0.0.2", 47001), C = Peer("127.0.0.3", 47001);
        BlockingCollection<string> AEvents = Record(A), BEvents = Record(B), CEvents = Record(C);

        // B must raise NewClient for A and take a message sent straight after Connect returns, and
        // B's reply must reach A, so Connect leaves both directions usable.
        A.Connect(IPAddress.Parse("127.0.0.2"), 47001);
        A.SendMessage("right after Connect");
        Expect(BEvents, "NewClient 127.0.0.1", "Message 127.0.0.1 right after Connect");
        B.SendMessage("back");
        Expect(AEvents, "Message 127.0.0.2 back");

        //A sends on while C connects and A connects back to it
        bool Connected = false;
        int Sent = 0;
        // Type 0 packages raise no event on the receiver (see PackageTests), so this load never
        // shows up among the expected events.
        byte[] Nothing = A.GeneratePackage(0, 0, "", null);
        Task Sending = Task.Run(() => { while (!Connected) { A.SendBytes(Nothing); Sent++; } });
        // Waiting for more than 100 sends makes sure C's join and A's connect-back happen while A
        // is still sending.
        SpinWait.SpinUntil(() => Sent > 100);
        C.Connect(IPAddress.Parse("127.0.0.1"), 47001);
        Expect(AEvents, "NewClient 127.0.0.3");
        Connected = true;
        Sending.Wait();
        A.SendMessageTo("only C", IPAddress.Parse("127.0.0.3"));
        A.SendMessage("all");
        Expect(CEvents, "Message 127.0.0.1 only C", "Message 127.0.0.1 all");
        Expect(BEvents, "Message 127.0.0.1 all");
        // B must not get the message that A addressed only to C.
        ExpectNoMore(BEvents);
    }

    [Fact]
    public void ConnectWhereNothingListensFails()
    {
        AdvancedNetSend A = Peer("127.0.0.1", 47002);
        BlockingCollection<string> Events = Record(A);

        // Nothing listens on port 47003, so Connect throws and also raises ConnectingFailed.
        Assert.Throws<SocketException>(() => A.Connect(IPAddress.Parse("127.0.0.1"), 47003));
        Expect(Events, "ConnectingFailed 127.0.0.1");

        //A client whose port takes no connection: A's connect-back fails, and A accepts on
        new TcpClient("127.0.0.1", 47002).Client.Send(BitConverter.GetBytes(47003));
        Expect(Events, "ConnectingFailed 127.0.0.1");
        // A must still accept peers after the failed connect-back.
        Peer("127.0.0.2", 47002).Connect(IPAddress.Parse("127.0.0.1"), 47002);
        Expect(Events, "NewClient 127.0.0.2");
    }

    [Fact]
    public void PeerThatLeavesIsDroppedOnceAndMayComeBack()
    {
        AdvancedNetSend A = Peer("127.0.0.1", 47004);
        BlockingCollection<string> Events = Record(A);

        //The leaving peer, played with plain sockets that speak the handshake: its port, then A connects back;
        //a message in the same write as the port must not be taken for a part of it
        TcpListener Listener = new TcpListener(IPAddress.Parse("127.0.0.5"), 47004);
        Listener.Start();
        Socket Out = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        Out.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.5"), 0));
        Out.Connect(IPAddress.Parse("127.0.0.1"), 47004);
        byte[] Message = A.GeneratePackage(1, 0, "hi", null);
        Out.Send(BitConverter.GetBytes(47004).Concat(Message).ToArray());
        Socket In = Listener.AcceptSocket();
        Listener.Stop();
        In.ReceiveTimeout = 10000;
        byte[] Port = new byte[4];
        Assert.Equal(4, In.Receive(Port));
        Assert.Equal(47004, BitConverter.ToInt32(Port, 0));
        Expect(Events, "NewClient 127.0.0.5", "Message 127.0.0.5 hi");

        // Closing the peer's socket must raise exactly one ClientDisconnect, and receiving 0 bytes
        // on In shows that A closed its connection back as well.
        Out.Close();
        Expect(Events, "ClientDisconnect 127.0.0.5");
        Assert.Equal(0, In.Receive(Port));
        ExpectNoMore(Events);

        AdvancedNetSend B = Peer("127.0.0.5", 47004);
        BlockingCollection<string> BEvents = Record(B);
        B.Connect(IPAddress.Parse("127.0.0.1"), 47004);
        B.SendMessage("again");
        Expect(Events, "NewClient 127.0.0.5", "Message 127.0.0.5 again");
        A.SendMessageTo("welcome back", IPAddress.Parse("127.0.0.5"));
        Expect(BEvents, "Message 127.0.0.1 welcome back");
    }
}
