using System.Threading;

namespace TridentCommon.Threading
{
    /// <summary>
    /// Holds the write lock from construction until Dispose.
    /// </summary>
    public class WriteLock : LockHolder
    {
        public WriteLock(LockWrapper<ReaderWriterLockSlim> wrapper)
        {
            wrapper.LockObject.EnterWriteLock();
            this.Hold(wrapper.LockObject.ExitWriteLock);
        }
    }
}
