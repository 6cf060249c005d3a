/*
 * A note record tied to a parent record by parent_type and parent_id. filename and file_mime_type
 * describe an attached file, but the file's content is not held here.
 */
using SyriBex.Entities.OUTLOOK.Interfaces;

namespace SyriBex.Entities.CRM
{
    public class Note : CrmEntity
    {
        public Note(string userId, IOutlookItem outlookItem = null) : base(userId, outlookItem)
        {
        }

        public string name { get; set; }
        public string description { get; set; }
        public string parent_type { get; set; }
        public string parent_id { get; set; }
        public string filename { get; set; }
        public string file_mime_type { get; set; }
    }
}
