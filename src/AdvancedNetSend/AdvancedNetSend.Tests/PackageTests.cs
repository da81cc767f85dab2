/*
 * Sends packages between two loopback instances and checks what arrives: a file of 3,000,000 bytes
 * intact, several packages in a row each with its own fields, and malformed bytes that must end
 * the connection on both sides. Each test uses its own port, so tests running in parallel don't
 * collide.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using Xunit;
using static Loopback;

public class PackageTests
{
    [Fact]
    public void FileOfSomeMegabytesArrivesWhole()
    {
        AdvancedNetSend A = Peer("127.0.0.1", 47005), B = Peer("127.0.0.2", 47005);
        BlockingCollection<FileRecievedEventArgs> Files = new BlockingCollection<FileRecievedEventArgs>();
        B.FileRecieved += Files.Add;
        A.Connect(IPAddress.Parse("127.0.0.2"), 47005);

        string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(Folder);
        byte[] Data = new byte[3000000];
        // A fixed seed gives the same data on every run, so a failure can be repeated.
        new Random(1).NextBytes(Data);
        File.WriteAllBytes(Path.Combine(Folder, "payload.bin"), Data);
        A.SendFile(Path.Combine(Folder, "payload.bin"));

        FileRecievedEventArgs Recieved;
        // The 20-second wait allows for the size of the transfer.
        Assert.True(Files.TryTake(out Recieved, 20000));
        Assert.Equal("payload.bin", Recieved.FileName);
        Assert.Equal(Data, Recieved.FileData);
        // SaveFile must write exactly the received bytes.
        Recieved.SaveFile(Path.Combine(Folder, "saved.bin"));
        Assert.Equal(Data, File.ReadAllBytes(Path.Combine(Folder, "saved.bin")));
        Directory.Delete(Folder, true);
    }

    [Fact]
    public void PackagesSentAtOnceArriveEachWithItsValues()
    {
        AdvancedNetSend A = Peer("127.0.0.1", 47006), B = Peer("127.0.0.2", 47006);
        BlockingCollection<string> Events = Record(B);
        A.Connect(IPAddress.Parse("127.0.0.2"), 47006);
        Expect(Events, "NewClient 127.0.0.1");

        // Type 0 raises no event, so only four events are expected, and the custom type reaches
        // UnknownPackageRecieved with its integer, string and bytes unchanged.
        A.SendBytes(A.GeneratePackage(0, 5, "ignored", null));
        A.SendBytes(A.GeneratePackage(100000, 123456, "custom", new byte[] { 1, 2, 3 }));
        A.SendMessage("one");
        A.SendMessage("two");
        A.SendMessage("three");
        Expect(Events, "Package 127.0.0.1 100000 123456 custom 1,2,3", "Message 127.0.0.1 one", "Message 127.0.0.1 two", "Message 127.0.0.1 three");
        ExpectNoMore(Events);
    }

    [Fact]
    public void MalformedPackageClosesItsConnection()
    {
        AdvancedNetSend A = Peer("127.0.0.1", 47010), B = Peer("127.0.0.2", 47010);
        BlockingCollection<string> AEvents = Record(A), BEvents = Record(B);

        //A message whose integer has 2 bytes, and a header whose byte content is above the 51.2 MB bound
        byte[] ShortInteger = new byte[42], TooLong = new byte[40];
        ShortInteger[0] = 1;
        ShortInteger[4] = 2;
        BitConverter.GetBytes(100000000).CopyTo(TooLong, 20);
        // Connecting again before each malformed input shows that A accepts a new connection after
        // dropping one.
        foreach (byte[] Malformed in new[] { ShortInteger, TooLong })
        {
            B.Connect(IPAddress.Parse("127.0.0.1"), 47010);
            Expect(AEvents, "NewClient 127.0.0.2");
            B.SendBytes(Malformed);
            Expect(AEvents, "ClientDisconnect 127.0.0.2");
            Expect(BEvents, "ClientDisconnect 127.0.0.1");
        }
    }
}
