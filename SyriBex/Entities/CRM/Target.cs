using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Entities.CRM
{
    /// <summary>
    /// A record of the Prospects module.
    /// </summary>
    public class Target : CrmPerson
    {
        public Target(string userId, IOutlookItem outlookItem = null) : base(userId, outlookItem)
        {
        }
    }
}
