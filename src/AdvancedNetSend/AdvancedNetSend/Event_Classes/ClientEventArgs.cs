/*
 * Carries the remote client's IP for connect, disconnect and connect-failure events.
 */
using System;
using System.Net;

public class ClientEventArgs : EventArgs
{


    public IPAddress IP = null;

    public ClientEventArgs(IPAddress IP)
    {


        this.IP = IP;
    }

}
