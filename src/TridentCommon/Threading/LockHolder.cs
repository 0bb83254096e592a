using System;

namespace TridentCommon.Threading
{
    /// <summary>
    /// Base of the using-scoped locks: Dispose releases what the constructor took, if it took it.
    /// </summary>
    public abstract class LockHolder : IDisposable
    {
        private Action release;

        protected void Hold(Action release)
        {
            this.release = release;
        }

        public void Dispose()
        {
            if (this.release != null)
            {
                this.release();
                this.release = null;
            }
        }
    }
}
