namespace ElveRen
{
    /// <summary>
    /// The running add-in, for code that is not handed it.
    /// </summary>
    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
