/*
 * Carries a received text message and the sender's IP, taken from type-1 packages.
 */
using System;
using System.Net;

public class MessageRecievedEventArgs : EventArgs {

    public IPAddress IP = null;

    public string Message = null;

    public MessageRecievedEventArgs(IPAddress IP, string Message) {
        this.IP = IP;
        this.Message = Message;
    }
}
