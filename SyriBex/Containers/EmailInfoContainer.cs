using System.Collections.Generic;

namespace SyriBex.Containers
{
    /// <summary>
    /// What the selected mail says of itself, for prefilling forms; every field is empty when no
    /// mail is selected.
    /// </summary>
    public class EmailInfoContainer
    {
        public string SenderName { get; set; } = string.Empty;
        public string SenderAddress { get; set; } = string.Empty;
        public List<string> Recipients { get; set; } = new List<string>();
        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
    }
}
