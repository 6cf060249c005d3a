using System;
using VelteNor.SynchronizationModule;

namespace VelteNor.Services
{
    /// <summary>
    /// The outcome of one sent mail pass: Done when it ran to the end, the emails imported from
    /// the CRM, the mails filed in it, and how long it took.
    /// </summary>
    public class SynchronizationResult
    {
        public bool Done { get; set; }
        public ImportResult Imported { get; set; }
        public int Resolved { get; set; }
        public TimeSpan Time { get; set; }
    }
}
