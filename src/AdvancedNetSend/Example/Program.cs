//Example: one peer. Arguments: the IP and port to listen on, then optionally a peer's IP and port to connect to.
//Each line typed is sent to all peers, "/file PATH" sends that file; a peer that sends "hello" runs the hook.
using System;
using System.Net;

public static class Example
{
    public static void Main(string[] Args)
    {
        // The first two arguments are required; a missing one throws IndexOutOfRangeException, a
        // non-numeric port FormatException.
        AdvancedNetSend NetSend = new AdvancedNetSend(IPAddress.Parse(Args[0]), Convert.ToInt32(Args[1]));

        Console.WriteLine("LocalIP: " + string.Join<IPAddress>(", ", NetSend.LocalIP));
        Console.WriteLine("WanIP: " + NetSend.WanIP);

        NetSend.NewClient += e => Console.WriteLine("NewClient: " + e.IP);
        NetSend.ConnectingFailed += e => Console.WriteLine("ConnectingFailed: " + e.IP);
        NetSend.ClientDisconnect += e => Console.WriteLine("ClientDisconnect: " + e.IP);
        NetSend.MessageRecieved += e =>
        {
            Console.WriteLine("MessageRecieved from " + e.IP + ": " + e.Message);
            // Every message is tried as a hook name; names without a hook do nothing.
            NetSend.HookInvoker(e.Message);
        };
        NetSend.FileRecieved += e =>
        {
            Console.WriteLine("FileRecieved from " + e.IP + ": " + e.FileName + " (" + e.FileData.Length + " bytes)");
            // Saved under the name the sender gave.
            e.SaveFile(e.FileName);
        };
        NetSend.UnknownPackageRecieved += e => Console.WriteLine("UnknownPackageRecieved from " + e.IP + ": type " + e.Typ + ", " + e.IntContent + ", " + e.StringContent);

        NetSend.AddHook("hello", () => Console.WriteLine("Hook hello executed"));

        // A third argument without a fourth is ignored.
        if (Args.Length >= 4)
        {
            NetSend.Connect(IPAddress.Parse(Args[2]), Convert.ToInt32(Args[3]));
        }

        string Line;
        // At end of input ReadLine gives null, which ends the program.
        while ((Line = Console.ReadLine()) != null)
        {
            if (Line.StartsWith("/file "))
            {
                // "/file " is 6 characters; the rest, as typed, is the path.
                NetSend.SendFile(Line.Substring(6));
            }
            else
            {
                NetSend.SendMessage(Line);
            }
        }
    }
}
