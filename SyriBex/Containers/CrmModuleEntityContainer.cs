using SyriBex.Entities.CRM.Interfaces;

namespace SyriBex.Containers
{
    /// <summary>
    /// A CRM record together with the module it belongs to.
    /// </summary>
    public class CrmModuleEntityContainer
    {
        public IObnelioCrmEntity Entity { get; set; }
        public string Module { get; set; }
    }
}
