namespace SyriBex.EventArgs
{
    /// <summary>
    /// The sent mail synchronisation's current step and its percentage, -1 when unknown.
    /// </summary>
    public class SugarEmailSynchronizationProgressEventArgs : System.EventArgs
    {
        public string Action { get; set; }
        public int Percentage { get; set; }
    }
}
