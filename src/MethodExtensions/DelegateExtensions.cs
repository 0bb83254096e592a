using System;
using TalleNia.Util;

namespace TalleNia.MethodExtensions
{
    public static class DelegateExtensions
    {
        /// <summary>
        /// Calls each subscriber in turn on this thread; a null delegate (no subscriber) does nothing, and
        /// a subscriber that throws is logged without stopping the others.
        /// </summary>
        public static void SafeInvoke(this Delegate handler, params object[] args)
        {
            if (handler == null)
                return;
            foreach (var subscriber in handler.GetInvocationList())
            {
                try
                {
                    subscriber.DynamicInvoke(args);
                }
                catch (Exception e)
                {
                    XriDebug.GetInstance().LogLine(DebugLvl.XRI_ERR, "A subscriber of {0} failed: {1}", subscriber.Method.Name, e.GetBaseException());
                }
            }
        }
    }
}
