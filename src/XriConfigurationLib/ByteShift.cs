namespace XriConfigurationLib
{
    /// <summary>
    /// The same helpers as TridentCommon.ByteShift, for the files that import this namespace.
    /// </summary>
    public class ByteShift : TridentCommon.ByteShift
    {
    }
}
