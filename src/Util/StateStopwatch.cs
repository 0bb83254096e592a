using System.Diagnostics;

namespace TalleNia.Util
{
    /// <summary>
    /// A state and how long it has held: setting Value (even to the same state) starts the count again.
    /// Milliseconds is the time stored by the last TouchStoredElapsedTime, so one timer tick sees one
    /// figure. The stopwatch reads as its state.
    /// </summary>
    public class StateStopwatch<T>
    {
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private T value;
        private long storedMilliseconds;

        public StateStopwatch(T initialState)
        {
            this.value = initialState;
        }

        public T Value
        {
            get
            {
                lock (this.stopwatch)
                    return this.value;
            }
            set
            {
                lock (this.stopwatch)
                {
                    this.value = value;
                    this.stopwatch.Restart();
                    this.storedMilliseconds = 0;
                }
            }
        }

        public long Milliseconds
        {
            get
            {
                lock (this.stopwatch)
                    return this.storedMilliseconds;
            }
        }

        public void TouchStoredElapsedTime()
        {
            lock (this.stopwatch)
                this.storedMilliseconds = this.stopwatch.ElapsedMilliseconds;
        }

        public static implicit operator T(StateStopwatch<T> stateStopwatch)
        {
            return stateStopwatch.Value;
        }
    }
}
