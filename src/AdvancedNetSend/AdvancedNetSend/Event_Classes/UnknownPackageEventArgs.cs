/*
 * Carries every decoded field of a received package whose type is not 0, 1 or 2, plus the sender's
 * IP, so handlers can process their own package types.
 */
using System;
using System.Net;

public class UnknownPackageEventArgs : EventArgs {

    public int Typ = 0;
    public int IntContent = 0;
    public string StringContent = null;
    public byte[] ByteContent = null;
    public IPAddress IP = null;

    public UnknownPackageEventArgs(int Typ, int IntContent, string StringContent, byte[] ByteContent, IPAddress IP) {

        this.Typ = Typ;
        this.IntContent = IntContent;
        this.StringContent = StringContent;
        this.ByteContent = ByteContent;
        this.IP = IP;
    }
}
