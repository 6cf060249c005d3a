using SolmeDor.Configs;
using SuiteCRMClient;
using SyriBex.Entities.CRM;

namespace VelteNor.Forms.Creating
{
    public class frmCreateLead : PersonCreationForm<Lead>
    {
        /// <summary>
        /// Fields and saving come from PersonCreationForm; only the title differs.
        /// </summary>
        public frmCreateLead(CRMProxy crmProxy) : base(crmProxy, MiroRenCRMContentConfig.CreateLeadTitle)
        {
        }
    }
}
