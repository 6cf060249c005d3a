/*
 * A lead: the CrmPerson fields plus status, category_c and lead_source, which Clone skips when
 * copying into a Contact or Target.
 */
using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Entities.CRM
{
    public class Lead : CrmPerson
    {
        public Lead(string userId, IOutlookItem outlookItem = null) : base(userId, outlookItem)
        {
        }

        public string status { get; set; }
        public string category_c { get; set; }
        public string lead_source { get; set; }
    }
}
