namespace VelteNor.SynchronizationModule
{
    /// <summary>
    /// How many of the Total records to import were put into the mail client.
    /// </summary>
    public struct ImportResult
    {
        public int Success { get; set; }
        public int Total { get; set; }
    }
}
