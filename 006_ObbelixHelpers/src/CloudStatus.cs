namespace Obbelix.Helpers
{
    /// <summary>
    /// Access to the shared storage, in ascending order (CloudStorage compares with &gt;).
    /// </summary>
    public enum CloudStatus
    {
        None,
        ReadOnly,
        Admin
    }
}
