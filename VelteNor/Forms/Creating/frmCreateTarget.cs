using SolmeDor.Configs;
using SuiteCRMClient;
using SyriBex.Entities.CRM;

namespace VelteNor.Forms.Creating
{
    public class frmCreateTarget : PersonCreationForm<Target>
    {
        /// <summary>
        /// Fields and saving come from PersonCreationForm; only the title differs.
        /// </summary>
        public frmCreateTarget(CRMProxy crmProxy) : base(crmProxy, MiroRenCRMContentConfig.CreateTargetTitle)
        {
        }
    }
}
