using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// Each pair of peers uses two TCP connections. The one this side dialled is kept in _WorkSockets
/// and is only sent on. The one the peer dialled is only read from. Every event except HookExecuted
/// is raised on a new STA thread, so handlers run off the receive thread and must marshal to any
/// form themselves.
/// </summary>
public class AdvancedNetSend
{

    //Appclasses
    internal class PackageInfo
    {
        /// <summary>
        /// One decoded package. Typ 1 is a message and 2 a file, 0 is dropped, and any other value
        /// goes to UnknownPackageRecieved.
        /// </summary>
        public int Typ = 0;
        public int IntContent = 0;
        public string StringContent = null;
        public byte[] ByteContent = null;
        public IPAddress IP = null;

        public PackageInfo(int Typ, int IntContent, string StringContent, byte[] ByteContent, IPAddress IP)
        {
            this.Typ = Typ;
            this.IntContent = IntContent;
            this.StringContent = StringContent;
            this.ByteContent = ByteContent;
            this.IP = IP;
        }
    }

    /// <summary>
    /// A connection accepted from a peer, with its 40-byte header buffer that is reused for every
    /// package read on that connection.
    /// </summary>
    internal class Pack
    {
        //Classes for the network packing system
        public Socket Sock = null;
        public byte[] Buffer = null;
        public Pack(Socket Sock, byte[] Buffer)
        {
            this.Sock = Sock;
            this.Buffer = Buffer;
        }
    }

    //Event definitions
    public delegate void ClientEventHandler(ClientEventArgs e);

    public event ClientEventHandler NewClient;

    public event ClientEventHandler ClientDisconnect;

    public event ClientEventHandler ConnectingFailed;

    public delegate void MessageRecievedEventHandler(MessageRecievedEventArgs e);

    public event MessageRecievedEventHandler MessageRecieved;

    public delegate void FileReceivedEventHandler(FileRecievedEventArgs e);

    public event FileReceivedEventHandler FileRecieved;

    //Native classes & definitions
    private byte[] _DefaultBuffer = new byte[51200000]; //bufferupperbound is 51200000 bytes = 51.2 megabytes

    private Socket _ListenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

    /// <summary>
    /// Outgoing connections keyed by peer address. Access locks the dictionary itself, because the
    /// receive threads remove entries while senders enumerate it.
    /// </summary>
    private Dictionary<System.Net.IPAddress, Socket> _WorkSockets = new Dictionary<System.Net.IPAddress, Socket>();

    /// <summary>
    /// The port each peer listens on, from its handshake or from Connect. A later, different value
    /// for the same address replaces the earlier one.
    /// </summary>
    private Dictionary<System.Net.IPAddress, int> _PortDict = new Dictionary<System.Net.IPAddress, int>();

    /// <summary>
    /// Peers that dialled in. An address is handled once until its incoming connection drops.
    /// </summary>
    private List<IPAddress> _ClientList = new List<IPAddress>();

    /// <summary>
    /// Peers this side dialled. NewClientConnection checks it so it does not dial back a peer that
    /// is answering this side's own Connect.
    /// </summary>
    private List<IPAddress> _ClientsConnectetTo = new List<IPAddress>();

    private Dictionary<object, MethodInvoker> _HookDict = new Dictionary<object, MethodInvoker>();

    private System.Net.IPAddress[] _LocalIP = null;

    private System.Net.IPAddress _WanIP = null;

    private int _Port = 0;

    //Usefull functions & subruotines

    protected virtual void OnHookExecuted(HookEventArgs e)
    {
        //Summery:
        //Raises the HookExecuted-Event

        //Interface:
        //OnHookExecuted(e):
        //	e: Defines the EventArgs for the OnHookExecuted-Event

        if (HookExecuted != null)
        {
            HookExecuted(e);
        }
    }

    protected virtual void OnConnectingFailed(ClientEventArgs e)
    {
        //Summery:
        //Raises the OnConnectFailed-Event

        //Interface:
        //OnConnectingFailed(e):
        //	e: Defines the EventArgs for the OnConnectingFailed-Event

        if (ConnectingFailed != null)
        {
            ConnectingFailed(e);
        }
    }

    protected virtual void OnNewClient(ClientEventArgs e)
    {
        //Summery:
        //Raises the NewClient-Event

        //Interface:
        //OnNewClient(e):
        //	e: Defines the EventArgs for the OnNewClient-Event

        if (NewClient != null)
        {
            NewClient(e);
        }
    }

    private void NewClientThread(object Parameter)
    {

        ClientEventArgs e = (ClientEventArgs)Parameter;

        OnNewClient(e);
    }
    private void ClientDisconnectThread(object Parameter)
    {

        ClientEventArgs e = (ClientEventArgs)Parameter;

        OnClientDisconnect(e);
    }
    private void ConnectingFailedThread(object Parameter)
    {

        ClientEventArgs e = (ClientEventArgs)Parameter;

        OnConnectingFailed(e);
    }
    private void MessageRecievedThread(object Parameter)
    {

        MessageRecievedEventArgs e = (MessageRecievedEventArgs)Parameter;

        OnMessageRecieved(e);
    }
    private void FileRecievedThread(object Parameter)
    {

        FileRecievedEventArgs e = (FileRecievedEventArgs)Parameter;

        OnFileRecieved(e);
    }

    //Methods

    public AdvancedNetSend(IPAddress IP, int Port)
    {
        //Summery:
        //Opens a listeining server at the given IP and Port and is able to send / to recieve at the same port

        //Interface:
        //AdvancedNetSend(IP, Port):
        //	IP = The IP to listeen to
        //	Port = The Port to listeen to & to send / to recieve from

        _Port = Port;

        // Connect announces this same port to peers, so they dial back here.
        _ListenSocket.Bind(new IPEndPoint(IP, Port));
        _ListenSocket.Listen(100);

        // Accepting starts before the address lookups below. GetWanIP blocks on an HTTP request,
        // which delays the constructor but not incoming connections.
        _ListenSocket.BeginAccept(NewClientConnection, null);

        _LocalIP = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
        _WanIP = GetWanIP();
    }

    /// <summary>
    /// Handshake for one incoming connection: read the peer's 4-byte listening port, record it,
    /// start reading packages, then dial back unless this side already dialled the peer. NewClient
    /// is raised only for peers that dialled first.
    /// </summary>
    private void NewClientConnection(IAsyncResult ar)
    {
        //Summery:
        //Opens a bytestream to the new client and recieves a intiger that defines the port to connect to the client to send messages

        //Interface:
        //NewClientConnection(ar):
        //	ar: The IAsyncResult Parameter

        Socket LocalSocket = _ListenSocket.EndAccept(ar);

        byte[] PortBuff = new byte[4];

        //This needs to be a synchronizous connection
        LocalSocket.Receive(PortBuff);

        // BitConverter uses the machine's byte order, which matches what Connect sends with
        // BitConverter.GetBytes.
        int SendOnPort = BitConverter.ToInt32(PortBuff, 0);

        Pack LocalPackage = new Pack(LocalSocket, new byte[40]);


        IPEndPoint EndPoint = LocalPackage.Sock.RemoteEndPoint as IPEndPoint;

        try
        {
            // A known address with a different port is overwritten. The same port is left as it
            // is.
            _PortDict.Add(EndPoint.Address, SendOnPort);
        }
        catch { if (!(_PortDict[EndPoint.Address] == SendOnPort)) { _PortDict.Remove(EndPoint.Address); _PortDict.Add(EndPoint.Address, SendOnPort); } }

        EndPoint endpoint = EndPoint;

        // The buffer is 40 bytes, so each read on this socket starts with one package header.
        LocalPackage.Sock.BeginReceiveFrom(LocalPackage.Buffer, 0, LocalPackage.Buffer.Length, SocketFlags.None, ref endpoint, NewRecieveFrom, LocalPackage);

        IPAddress ClientIP = EndPoint.Address;
        if ((!_ClientList.Contains(ClientIP)))
        {
            _ClientList.Add(ClientIP);
            // A peer answering this side's Connect is already listed here. It is not dialled a
            // second time, and no NewClient is raised for it.
            if ((!_ClientsConnectetTo.Contains(ClientIP)))
            {
                try
                {
                    Connect(ClientIP, SendOnPort);

                    ClientEventArgs e = new ClientEventArgs(ClientIP);

                    Thread NewClientEvThread = new Thread(NewClientThread);
                    NewClientEvThread.SetApartmentState(ApartmentState.STA);
                    NewClientEvThread.Start(e);
                }
                catch (SocketException)
                {
                    //Connect raised ConnectingFailed, so there is no new client, and the server accepts on
                }

            }
        }

        // Accepting is re-armed only after the handshake, so incoming connections are handled one
        // at a time.
        _ListenSocket.BeginAccept(NewClientConnection, null);
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException when the hook is already registered.
    /// </summary>
    public void AddHook(object _Hook, MethodInvoker _VoidToStart)
    {
        //Summery:
        //Adds a Hook (a Voidname) to the list of possible functions that can be execuded over the network

        //Interface:
        //AddHook(_Hook, _VoidToStart):
        //	_Hook = The Hook the client has to send to execute the Void
        //	_VoidToStart = The Method to invoke

        _HookDict.Add(_Hook, _VoidToStart);
    }

    /// <summary>
    /// Removing an unknown hook does nothing.
    /// </summary>
    public void RemoveHook(object _Hook)
    {
        //Summery:
        //Removes a Hook from the list

        //Interface:
        //RemoveHook(_Hook):
        //	_Hook = A string that identifies the hook to remove

        _HookDict.Remove(_Hook);
    }

    public bool HookExists(object _Hook)
    {
        //Summery:
        //Returns if a specific Hook exists

        //Interface:
        //HookExists(_Hook):
        //	_Hook = A object that identifies the hook to look up

        return _HookDict.ContainsKey(_Hook);
    }

    /// <summary>
    /// An unknown hook returns silently. HookExecuted is raised on the calling thread before the
    /// method runs, and a handler that sets Cancel stops the invoke.
    /// </summary>
    public void HookInvoker(object _Hook)
    {
        //Summery:
        //invokes a method with a given hook

        //Interface:
        //HookInvoker(_Hook):
        //	_HOok = A object that identifies the method to execute

        try { _HookDict[_Hook].ToString(); }
        catch { return; }


        HookEventArgs e = new HookEventArgs(_Hook, _HookDict[_Hook]);

        OnHookExecuted(e);

        if (!(e.Cancel))
        {
            _HookDict[_Hook].Invoke();
        }


    }

    /// <summary>
    /// Dials a peer and announces _Port as 4 bytes, so the peer can dial back. Any connect failure
    /// raises ConnectingFailed on its own thread and then throws a SocketException with
    /// ConnectionRefused, whatever the real cause.
    /// </summary>
    public void Connect(IPAddress IP, int Port)
    {

        //Summery:
        //Connects to a given remote host and sends the local port

        //Interface:
        //Connect(IP, Port):
        //	IP = The remote IP
        //	Port = The remote port

        IPEndPoint EndPoint = new IPEndPoint(IP, Port);

        // The address is listed before dialling, so the peer's dial-back, which may arrive at
        // once, finds it and is not answered with another Connect.
        _ClientsConnectetTo.Add(IP);

        //The connection leaves from the listening IP, so that the remote host connects back to it
        Socket WorkSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        // Port 0 lets the system pick the local port.
        WorkSocket.Bind(new IPEndPoint((_ListenSocket.LocalEndPoint as IPEndPoint).Address, 0));

        try
        {
            WorkSocket.Connect(EndPoint);
        }
        catch
        {
            Thread ConnectingFailedEvThread = new Thread(ConnectingFailedThread);
            ConnectingFailedEvThread.SetApartmentState(ApartmentState.STA);
            ConnectingFailedEvThread.Start(new ClientEventArgs(IP));

            _ClientsConnectetTo.Remove(IP);

            throw new SocketException((int)SocketError.ConnectionRefused);
        }

        WorkSocket.Send(BitConverter.GetBytes(_Port));
        lock (_WorkSockets)
        {
            // The indexer replaces an earlier socket for the same address.
            _WorkSockets[IP] = WorkSocket;
        }

        try
        {
            // Same replace-if-different rule as in NewClientConnection.
            _PortDict.Add(EndPoint.Address, EndPoint.Port);
        }
        catch { if (!(_PortDict[EndPoint.Address] == EndPoint.Port)) { _PortDict.Remove(EndPoint.Address); _PortDict.Add(EndPoint.Address, EndPoint.Port); }}
    

    }

    /// <summary>
    /// Reads one package per callback: finish the 40-byte header, check the three lengths, read the
    /// payload, dispatch it, then re-arm. Re-arming only after dispatch keeps the packages of one
    /// connection in order. Any exception tears down both connections to that peer and raises
    /// ClientDisconnect.
    /// </summary>
    private void NewRecieveFrom(IAsyncResult ar)
    {
        //Summery:
        //Recieves new data from the network

        //Interface:
        //NewRecieveFrom(ar):
        //	ar = The asyncresult

        Pack LocalPackage = (Pack)ar.AsyncState;

        try
        {
            EndPoint endpoint = LocalPackage.Sock.RemoteEndPoint;

            //Read on until the header and then the whole package are in
            RecieveRest(LocalPackage.Sock, LocalPackage.Buffer, LocalPackage.Sock.EndReceiveFrom(ar, ref endpoint));

            //A length below 0 or above the buffer's upper bound is no package, the connection is closed
            int[] Lengths = new int[] { BitConverter.ToInt32(LocalPackage.Buffer, 4), BitConverter.ToInt32(LocalPackage.Buffer, 10), BitConverter.ToInt32(LocalPackage.Buffer, 20) };
            foreach (int Length in Lengths)
            {
                if (Length < 0 || Length > _DefaultBuffer.Length)
                {
                    throw new InvalidDataException("Package length out of range");
                }
            }

            // Example: the message "hi" has lengths 4, 2 and 0, so the package is 40 + 4 + 2 + 0 =
            // 46 bytes.
            byte[] Package = new byte[40 + Lengths[0] + Lengths[1] + Lengths[2]];
            LocalPackage.Buffer.CopyTo(Package, 0);
            // Reading resumes at 40 because the header was already copied in.
            RecieveRest(LocalPackage.Sock, Package, 40);

            DecryptPackage(Package, LocalPackage.Sock);

            LocalPackage.Sock.BeginReceiveFrom(LocalPackage.Buffer, 0, LocalPackage.Buffer.Length, SocketFlags.None, ref endpoint, NewRecieveFrom, LocalPackage);
        }
        catch (Exception)
        {
            //A lost connection or a malformed package closes the connection
            ClientEventArgs e = new ClientEventArgs((LocalPackage.Sock.RemoteEndPoint as IPEndPoint).Address);

            try { _ClientsConnectetTo.Remove(e.IP); }
            catch { }

            try { _ClientList.Remove(e.IP); }
            catch { }

            lock (_WorkSockets)
            {
                if (_WorkSockets.ContainsKey(e.IP))
                {
                    _WorkSockets[e.IP].Close();
                    _WorkSockets.Remove(e.IP);
                }
            }

            Thread DiconnectThread = new Thread(ClientDisconnectThread);
            DiconnectThread.SetApartmentState(ApartmentState.STA);
            DiconnectThread.Start(e);

            LocalPackage.Sock.Close();
        }

    }

    /// <summary>
    /// When Offset equals Buffer.Length nothing is read. Receive blocks, so this runs synchronously
    /// on the callback thread.
    /// </summary>
    private void RecieveRest(Socket Sock, byte[] Buffer, int Offset)
    {
        //Summery:
        //Recieves from a socket until the buffer is full, a read of 0 bytes means the client disconnected

        //Interface:
        //RecieveRest(Sock, Buffer, Offset):
        //	Sock = The socket to recieve from
        //	Buffer = The buffer to fill
        //	Offset = The number of bytes that are already in the buffer

        while (Offset < Buffer.Length)
        {
            int Count = Sock.Receive(Buffer, Offset, Buffer.Length - Offset, SocketFlags.None);
            if (Count == 0)
            {
                throw new SocketException((int)SocketError.ConnectionReset);
            }
            Offset += Count;
        }
    }

    /// <summary>
    /// Goes to every peer in _WorkSockets. With no peers, nothing is sent.
    /// </summary>
    public void SendMessage(string Text)
    {
        //Summery:
        //Sends a message over the network

        //Interface:
        //SendMessage(Text):
        //	Text = The text to send to all clients

        SendBytes(GeneratePackage(1, 0, Text, null));
    }
    /// <summary>
    /// IP needs an outgoing connection and a known port, as SendBytesTo requires.
    /// </summary>
    public void SendMessageTo(string Text, IPAddress IP)
    {
        //Summery:
        //Sends a message over the network

        //Interface:
        //SendMessage(Text, IP):
        //	Text = The text to send to a specific client
        //	IP = The client that gets the message

        SendBytesTo(GeneratePackage(1, 0, Text, null), IP);
    }

    /// <summary>
    /// Returns the addresses cached by the constructor. A fresh lookup is done only while the cache
    /// is null.
    /// </summary>
    public System.Net.IPAddress[] LocalIP
    {
        get
        {
            if (_LocalIP == null)
            {
                return Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            }
            else
            {
                return _LocalIP;
            }

        }
    }

    public IPAddress WanIP
    {
        get
        {
            if (_WanIP == null)
            {
                return GetWanIP();
            }
            else
            {
                return _WanIP;
            }

        }
    }

    public bool HasActiveInternetConnection
    {
        get
        {
            return IsOnline("www.google.de");
        }
    }

    /// <summary>
    /// The timeout is 120 ms with a 32-byte payload, and any status other than Success throws. An
    /// empty IP throws ArgumentException.
    /// </summary>
    public int Ping(string IP)
    {
        //Summery:
        //Get the ping to an IP

        //Interface:
        //Ping(IP):
        //	IP = The IP to ping
        if (!(IP.Length >= 1))
        {
            throw new System.ArgumentException("Parameters: [<Uri>]");
        }

        Ping pingSender = new Ping();


        PingOptions options = new PingOptions();


        options.DontFragment = true;

        byte[] buffer = Encoding.ASCII.GetBytes("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa");
        int timeout = 120;

        PingReply reply = pingSender.Send(IP, timeout, buffer, options);

        if (!(reply.Status == IPStatus.Success))
        {
            throw new Exception("Der server ist offline", null);
        }


        return Convert.ToInt16(reply.RoundtripTime);
    }

    /// <summary>
    /// Same probe as Ping, but every failure returns false, including empty or null input and names
    /// that cannot be resolved.
    /// </summary>
    public bool IsOnline(string IP)
    {
        //Summery:
        //Returns if an URI is online, can look if either a website or a local host is online

        //Interface:
        //IsOnline[Url]:
        //	IP = The url or the ip
        //	Returns boolean value
        try
        {
            if (!(IP.Length >= 1))
            {
                throw new System.ArgumentException("Parameters: [<Uri>]");
            }

            Ping pingSender = new Ping();

            PingOptions options = new PingOptions();


            options.DontFragment = true;

            byte[] buffer = Encoding.ASCII.GetBytes("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa");
            int timeout = 120;

            PingReply reply = null;

            reply = pingSender.Send(IP, timeout, buffer, options);

            if (!(reply.Status == IPStatus.Success))
            {
                return false;
            }

            return true;
        }
        catch
        {
            return false;
        }


    }

    private IPAddress GetWanIP()
    {
        //Summery:
        //Get the wan (internet) IP Adress

        //Interface:
        //GetWanIP:
        //	none
        //	Returns an IPAddress value

        IPAddress ip = IPAddress.Parse("0.0.0.0");

        try
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create("http://checkip.dyndns.org");
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            if (!(response == null))
            {
                string Page = new StreamReader(response.GetResponseStream()).ReadToEnd();
                int FirstPos = Page.IndexOf(":") + 1;
                int SecondPos = Page.IndexOf("<", FirstPos);
                string IPString = Page.Substring(FirstPos, SecondPos - FirstPos).Trim();

                if (!(IPString.Length <= 7))
                {
                    ip = IPAddress.Parse(IPString);

                    response.Close();
                }
            }
        }
        catch
        {

        }
        return ip;
    }

    /// <summary>
    /// Files of 51,200,000 bytes or more, the size of _DefaultBuffer, are skipped without an error.
    /// The receiver uses the same size as its limit per section. Only the last path segment is sent
    /// as the name, so "C:\docs\a.txt" becomes "a.txt".
    /// </summary>
    public void SendFile(string Path)
    {
        //Summery:
        //Opens a file and sends it over the network

        //Interface:
        //SendFile(Path):
        //	Path = The Path to the File to send

        byte[] FileBytes = File.ReadAllBytes(Path);

        if (!(FileBytes.Length >= _DefaultBuffer.Length))
        {
            Path = Path.Replace("\\", "/");
            if (Path[Path.Length - 1] == '/')
            {
                Path = Path.Remove(Path.Length - 1);
            }

            int LastIndex = Path.LastIndexOf('/');
            string FileName = Path.Remove(0, LastIndex + 1);

            SendBytes(GeneratePackage(2, 0, FileName, FileBytes));
        }
    }
    /// <summary>
    /// Same size rule and name handling as SendFile.
    /// </summary>
    public void SendFileTo(string Path, IPAddress IP)
    {
        //Summery:
        //Opens a file and sends it over the network

        //Interface:
        //SendFile(Path, IP):
        //	Path = The Path to the File to send
        //	IP = The client that gets the file

        byte[] FileBytes = File.ReadAllBytes(Path);

        if (!(FileBytes.Length >= _DefaultBuffer.Length))
        {
            Path = Path.Replace("\\", "/");
            if (Path[Path.Length - 1] == '/')
            {
                Path = Path.Remove(Path.Length - 1);
            }

            int LastIndex = Path.LastIndexOf('/');
            string FileName = Path.Remove(0, LastIndex + 1);

            SendBytesTo(GeneratePackage(2, 0, FileName, FileBytes), IP);
        }
    }

    /// <summary>
    /// Starts one BeginSend per outgoing connection, all sharing Buffer. The method returns before
    /// any data is sent, and NewByteSend does not report send errors.
    /// </summary>
    public void SendBytes(byte[] Buffer)
    {
        //Summery:
        //Sends a bytestream over a socket (internal method)

        //Interface:
        //SendBytes(Buffer):
        //	Buffer = The buffer to send

        lock (_WorkSockets)
        {
            foreach (Socket WorkSocket in _WorkSockets.Values)
            {
                WorkSocket.BeginSend(Buffer, 0, Buffer.Length, SocketFlags.None, NewByteSend, null);
            }
        }
    }

    private void NewByteSend(IAsyncResult ar)
    {

    }

    /// <summary>
    /// Throws KeyNotFoundException when IP has no outgoing connection or no entry in _PortDict. The
    /// endpoint is the peer's listening port, which the work socket is already connected to.
    /// </summary>
    public void SendBytesTo(byte[] Buffer, IPAddress IP)
    {
        //Summery:
        //Sends a bytestream over a socket (internal method)

        //Interface:
        //SendBytesTo(Buffer, IP):
        //	Buffer = The buffer to send
        //	IP = The client that gets the buffer

        lock (_WorkSockets)
        {
            _WorkSockets[IP].BeginSendTo(Buffer, 0, Buffer.Length, SocketFlags.None, new IPEndPoint(IP, _PortDict[IP]), NewByteSend, null);
        }
    }

    /// <summary>
    /// Layout: bytes 0-3 hold the type, 4-7 the int length, 10-13 the string length and 20-23 the
    /// byte length; the rest of the 40-byte header stays zero. Then come the int, the ASCII string
    /// and the bytes. A null StringContent makes the ASCII encoding throw. A null ByteContent gives
    /// an empty byte section.
    /// </summary>
    public byte[] GeneratePackage(int Type, int IntegerContent, string StringContent, byte[] ByteContent)
    {
        //Summery:
        //Generates a package from a given package to send it later over a socket (network)

        //Interface:
        //GeneratePackage(Type, IntegerContent, StringContent, ByteContent):
        //	Type = The Type to indentify the package later
        //	IntegerContent = The intiger content to send
        //	StringContent = The string content to send
        //	ByteContent = The bytecontent to send
        byte[] IntBuffer = BitConverter.GetBytes(IntegerContent);

        byte[] StrBuffer = Encoding.ASCII.GetBytes(StringContent);

        int IntBufLen = IntBuffer.Length;
        int StrBufLen = StringContent.Length;
        int ByteBufLen = 0;

        try
        {
            ByteBufLen = ByteContent.Length;
        }
        catch
        {
        }

        byte[] TypeBuf = BitConverter.GetBytes(Type);
        byte[] IntBufLenBuf = BitConverter.GetBytes(IntBufLen);
        byte[] StrBufLenBuf = BitConverter.GetBytes(StrBufLen);
        byte[] ByteBufLenBuf = BitConverter.GetBytes(ByteBufLen);

        // BitConverter.GetBytes(int) always returns 4 bytes, so this condition always holds and
        // null is never returned.
        if (TypeBuf.Length <= 4 && IntBufLenBuf.Length <= 6 && StrBufLenBuf.Length <= 10 && ByteBufLenBuf.Length <= 20)
        {
            byte[] buff = new byte[40 + IntBufLen + StrBufLen + ByteBufLen];

            //Make specifed space between the byte arrays

            //Set the type
            TypeBuf.CopyTo(buff, 0);

            //Set the int buf len
            IntBufLenBuf.CopyTo(buff, 4);

            //Set the str buf len
            StrBufLenBuf.CopyTo(buff, 10);

            //set the byte buf len
            ByteBufLenBuf.CopyTo(buff, 20);

            //Set the int buf
            IntBuffer.CopyTo(buff, 40);

            //Set the str buf
            StrBuffer.CopyTo(buff, 40 + IntBufLen);

            //Set the byte buf
            try
            {
                ByteContent.CopyTo(buff, 40 + IntBufLen + StrBufLen);
            }
            catch
            {
            }

            return buff;
        }

        return null;
    }

    /// <summary>
    /// Splits a full package by the header lengths and dispatches it by type. An int section
    /// shorter than 4 bytes makes ToInt32 throw, and NewRecieveFrom treats that as a malformed
    /// package.
    /// </summary>
    private void DecryptPackage(byte[] Buffer, Socket ActiveSocket)
    {
        //Summery:
        //Decrypts a generated package to acces the diffrent values

        //Interface:
        //DecryptPackage(Buffer, ActiveSocket:
        //	Buffer = The content to decrypt
        //	ActiveSocket = The socket where the package was recieved from (internal method)

        byte[] TypeBuf = new byte[4];
        byte[] IntBufLenBuf = new byte[6];
        byte[] ByteBufLenBuf = new byte[20];
        byte[] StrBufLenBuf = new byte[10];


        //BlockCopy the diffrent vars from the byte array
        Array.Copy(Buffer, 0, TypeBuf, 0, 4);
        Array.Copy(Buffer, 4, IntBufLenBuf, 0, 6);
        Array.Copy(Buffer, 20, ByteBufLenBuf, 0, 20);
        Array.Copy(Buffer, 10, StrBufLenBuf, 0, 10);

        //Transform the indexes to integers
        int Type = BitConverter.ToInt32(TypeBuf, 0);
        int IntBufLen = BitConverter.ToInt16(IntBufLenBuf, 0);
        int ByteBufLen = BitConverter.ToInt32(ByteBufLenBuf, 0);
        int StrBufLen = BitConverter.ToInt32(StrBufLenBuf, 0);

        //Calculate the startindex for the buffers
        int IntBufStartIndex = 40;
        int StrBufStartIndex = 40 + IntBufLen;
        int ByteBufStartIndex = StrBufStartIndex + StrBufLen;

        //Split and copy the diffrent buffers
        byte[] IntBuf = new byte[IntBufLen];
        byte[] StrBuf = new byte[StrBufLen];
        byte[] ByteBuf = new byte[ByteBufLen];

        Array.Copy(Buffer, IntBufStartIndex, IntBuf, 0, IntBufLen);
        Array.Copy(Buffer, ByteBufStartIndex, ByteBuf, 0, ByteBufLen);
        Array.Copy(Buffer, StrBufStartIndex, StrBuf, 0, StrBufLen);

        int Int = BitConverter.ToInt32(IntBuf, 0);
        string Str = Encoding.ASCII.GetString(StrBuf);

        IPEndPoint EndPoint = ActiveSocket.RemoteEndPoint as IPEndPoint;

        PackageInfo PackInfo = new PackageInfo(Type, Int, Str, ByteBuf, EndPoint.Address);

        // Type 0 is accepted and dropped.
        if ((Type == 0))
        {
            //Nothing to do....
        }
        else if ((Type == 1))
        {
            NewMessageRecieved(PackInfo);
        }
        else if ((Type == 2))
        {
            NewFileRecieved(PackInfo);
        }
        else
        {
            NewUnknownPackageRecieved(PackInfo);
        }
    }

    private void NewMessageRecieved(PackageInfo PackInfo)
    {

        MessageRecievedEventArgs e = new MessageRecievedEventArgs(PackInfo.IP, PackInfo.StringContent);

        // Each package gets a new thread, so handlers for consecutive packages can run in any
        // order.
        Thread MessageRecievedEvThread = new Thread(MessageRecievedThread);
        MessageRecievedEvThread.SetApartmentState(ApartmentState.STA);
        MessageRecievedEvThread.Start(e);
    }

    private void NewFileRecieved(PackageInfo PackInfo)
    {

        FileRecievedEventArgs e = new FileRecievedEventArgs(PackInfo.IP, PackInfo.StringContent, PackInfo.ByteContent);

        Thread FileRecievedEvThread = new Thread(FileRecievedThread);
        FileRecievedEvThread.SetApartmentState(ApartmentState.STA);
        FileRecievedEvThread.Start(e);
    }

    private void NewUnknownPackageRecieved(PackageInfo PackInfo)
    {

        UnknownPackageEventArgs e = new UnknownPackageEventArgs(PackInfo.Typ, PackInfo.IntContent, PackInfo.StringContent, PackInfo.ByteContent, PackInfo.IP);

        Thread UnknownPackageEvThread = new Thread(UnknownPackageRecievedThread);
        UnknownPackageEvThread.SetApartmentState(ApartmentState.STA);
        UnknownPackageEvThread.Start(e);

    }

    //EventsSubruotines

    public delegate void UnknownPackageEventHandler(UnknownPackageEventArgs e);

    public event UnknownPackageEventHandler UnknownPackageRecieved;

    private void UnknownPackageRecievedThread(object Parameter)
    {

        UnknownPackageEventArgs e = (UnknownPackageEventArgs)Parameter;

        OnUnknownPackageRecieved(e);
    }

    protected virtual void OnUnknownPackageRecieved(UnknownPackageEventArgs e)
    {
        //Summery:
        //Raises the UnkonwnPackageRecieved-Event

        //Interface:
        //OnUnknownPackageRecieved(e):
        //	e: Defines the EventArgs for the UnkonwnPackageRecieved-Event

        if (UnknownPackageRecieved != null)
        {
            UnknownPackageRecieved(e);
        }
    }

    protected virtual void OnClientDisconnect(ClientEventArgs e)
    {
        //Summery:
        //Raises the OnClientDisconnect-Event

        //Interface:
        //OnClientDisconnect(e):
        //	e: Defines the EventArgs for the OnClientDisconnect-Event

        if (ClientDisconnect != null)
        {
            ClientDisconnect(e);
        }
    }

    protected virtual void OnMessageRecieved(MessageRecievedEventArgs e)
    {
        //Summery:
        //Raises the OnMessageRecieved-Event

        //Interface:
        //OnMessageRecieved(e):
        //	e: Defines the EventArgs for the OnMessageRecieved-Event

        if (MessageRecieved != null)
        {
            MessageRecieved(e);
        }
    }

    protected virtual void OnFileRecieved(FileRecievedEventArgs e)
    {
        //Summery:
        //Raises the OnFileRecieved-Event

        //Interface:
        //OnFileRecieved(e):
        //	e: Defines the EventArgs for the OnFileRecieved-Event

        if (FileRecieved != null)
        {
            FileRecieved(e);
        }
    }

    public delegate void HookExecutedEventHandler(HookEventArgs e);

    public event HookExecutedEventHandler HookExecuted;
}
