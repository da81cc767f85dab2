/*
 * Checks that a hook added by name runs when invoked unless a HookExecuted handler sets Cancel,
 * and that unknown or removed names run nothing and throw nothing.
 */
using Xunit;
using static Loopback;

public class HookTests
{
    [Fact]
    public void HookRunsUnlessCancelledOrUnknown()
    {
        AdvancedNetSend A = Peer("127.0.0.1", 47007);
        int Runs = 0;
        bool Cancel = false;
        A.HookExecuted += e => e.Cancel = Cancel;
        A.AddHook("count", () => Runs++);
        Assert.True(A.HookExists("count"));

        A.HookInvoker("count");
        Assert.Equal(1, Runs);
        Cancel = true;
        A.HookInvoker("count");
        Assert.Equal(1, Runs);

        Cancel = false;
        A.HookInvoker("unknown");
        A.RemoveHook("count");
        Assert.False(A.HookExists("count"));
        A.HookInvoker("count");
        Assert.Equal(1, Runs);
    }
}
