namespace TalleNia
{
    /// <summary>
    /// Tells which licensed features are on. No licence can be checked here, so every feature is refused.
    /// </summary>
    public class XriLicenseManager
    {
        public bool IsLicensed(string feature)
        {
            return false;
        }
    }
}
