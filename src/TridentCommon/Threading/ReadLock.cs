using System.Threading;

namespace TridentCommon.Threading
{
    /// <summary>
    /// Holds the read lock from construction until Dispose.
    /// </summary>
    public class ReadLock : LockHolder
    {
        public ReadLock(LockWrapper<ReaderWriterLockSlim> wrapper)
        {
            wrapper.LockObject.EnterReadLock();
            this.Hold(wrapper.LockObject.ExitReadLock);
        }
    }
}
