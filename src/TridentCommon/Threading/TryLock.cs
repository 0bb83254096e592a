using System.Threading;

namespace TridentCommon.Threading
{
    /// <summary>
    /// Takes the lock only if it is free within timeoutMs (null: not waiting at all); GotLock tells.
    /// The thread that holds it takes it again at once. Dispose releases it only if it was taken.
    /// </summary>
    public class TryLock : LockHolder
    {
        public TryLock(LockWrapper<object> wrapper, int? timeoutMs)
        {
            this.GotLock = Monitor.TryEnter(wrapper.LockObject, timeoutMs ?? 0);
            if (this.GotLock)
            {
                this.Hold(() => Monitor.Exit(wrapper.LockObject));
            }
        }

        public bool GotLock { get; private set; }
    }
}
