namespace SyriBex.Containers
{
    /// <summary>
    /// What a mail client item's marks say of the CRM record it stands for; CrmId is empty for an
    /// item that stands for none.
    /// </summary>
    public class RecordInfoContainer
    {
        public string CrmId { get; set; } = string.Empty;
        public string Module { get; set; } = string.Empty;
        public string AssignedUserId { get; set; } = string.Empty;
        public string AssignedUserName { get; set; } = string.Empty;
        public string CrmDomain { get; set; } = string.Empty;
        public string LastSynchronizationTime { get; set; } = string.Empty;
    }
}
