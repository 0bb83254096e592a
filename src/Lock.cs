using System.Threading;
using TridentCommon.Threading;

namespace TalleNia
{
    /// <summary>
    /// Holds the wrapped object's monitor from construction until Dispose.
    /// </summary>
    public class Lock : LockHolder
    {
        public Lock(LockWrapper<object> wrapper)
        {
            Monitor.Enter(wrapper.LockObject);
            this.Hold(() => Monitor.Exit(wrapper.LockObject));
        }
    }
}
