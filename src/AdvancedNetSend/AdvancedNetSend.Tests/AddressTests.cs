using System;
using System.Net;
using Xunit;
using static Loopback;

public class AddressTests
{
    [Fact]
    public void WanIPIsWhatCheckIpReports()
    {
        Assert.Equal(IPAddress.Loopback, Peer("127.0.0.1", 47008).WanIP);
    }

    [Fact]
    public void PingAndIsOnlineAnswerForReachableHostsOnly()
    {
        AdvancedNetSend A = Peer("127.0.0.1", 47009);
        Assert.InRange(A.Ping("127.0.0.1"), 0, 120);
        Assert.True(A.IsOnline("127.0.0.1"));

        // An empty host makes Ping throw, while IsOnline answers false instead.
        Assert.Throws<ArgumentException>(() => A.Ping(""));
        Assert.False(A.IsOnline(""));

        //An empty label makes the lookup fail on this machine, with nothing sent to a name server
        Assert.ThrowsAny<Exception>(() => A.Ping("unknown..invalid"));
        Assert.False(A.IsOnline("unknown..invalid"));
    }
}
