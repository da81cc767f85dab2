/*
 * Passed to HookExecuted before a hook's method runs; setting Cancel to true stops HookInvoker
 * from invoking it.
 */
using System;
using System.Windows.Forms;

public class HookEventArgs : EventArgs {

    public object ExecutedHook = null;
    public MethodInvoker _VoidToExecute = null;
    public bool Cancel = false;

    public HookEventArgs(object Hook, MethodInvoker _VoidToExecute) {

        this.ExecutedHook = Hook;
        this._VoidToExecute = _VoidToExecute;
    }
}
