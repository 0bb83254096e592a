using System.Threading;

namespace TridentCommon.Threading
{
    /// <summary>
    /// A named lock object. Without an object of its own it makes one; a ReaderWriterLockSlim it makes
    /// allows recursion, because a thread holding the read lock may log, and logging reads again.
    /// </summary>
    public class LockWrapper<T> where T : class, new()
    {
        public LockWrapper(string name, T lockObject = null)
        {
            this.Name = name;
            this.LockObject = lockObject ?? (typeof(T) == typeof(ReaderWriterLockSlim)
                ? (T)(object)new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion)
                : new T());
        }

        public string Name { get; private set; }

        public T LockObject { get; private set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
