//Stand-in for http://checkip.dyndns.org, which can't be reached here: listens on 127.0.0.1 at the port given
//as its argument and answers every HTTP request with a page like checkip's, holding the caller's address.
//AdvancedNetSend reaches it through the runtime's proxy setting (http_proxy=http://127.0.0.1:PORT).
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

public static class CheckIp
{
    public static void Main(string[] Args)
    {
        TcpListener Listener = new TcpListener(IPAddress.Loopback, Convert.ToInt32(Args[0]));
        Listener.Start();

        while (true)
        {
            using (TcpClient Client = Listener.AcceptTcpClient())
            {
                NetworkStream Stream = Client.GetStream();

                //Read the request up to the empty line that ends its head
                string Request = "";
                byte[] Buffer = new byte[4096];
                while (!Request.Contains("\r\n\r\n"))
                {
                    int Count = Stream.Read(Buffer, 0, Buffer.Length);
                    if (Count == 0)
                    {
                        break;
                    }
                    Request += Encoding.ASCII.GetString(Buffer, 0, Count);
                }

                string Page = "<html><head><title>Current IP Check</title></head><body>Current IP Address: " + (Client.Client.RemoteEndPoint as IPEndPoint).Address + "</body></html>";
                byte[] Answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + Page.Length + "\r\nConnection: close\r\n\r\n" + Page);
                Stream.Write(Answer, 0, Answer.Length);
            }
        }
    }
}
