namespace BackgroundTransferSetup.Helpers
{
    /// <summary>
    /// How an edited resource is validated against the job's source: SetSource for a destination in
    /// another database, SetTarget for one in the source's own database.
    /// </summary>
    public enum ValidationTarget
    {
        SetSource,
        SetTarget
    }
}
