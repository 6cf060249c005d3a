using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SyriBex.MiroRenExceptions;
using SyriBex.RESTObjects;

namespace SuiteCRMClient
{
    /// <summary>
    /// The CRM's record methods, each sent with the proxy's current session.
    /// </summary>
    public class clsSuiteCRMHelper
    {
        public const int PageSize = 20;

        /// <summary>
        /// The proxy whose session was created last; the add-in has one proxy, which serves the
        /// helpers built without one.
        /// </summary>
        internal static CRMProxy LastProxy { get; set; }

        private readonly CRMProxy _crmProxy;
        private readonly RestClient _restClient;

        public clsSuiteCRMHelper() : this(LastProxy)
        {
        }

        public clsSuiteCRMHelper(CRMProxy crmProxy)
        {
            _crmProxy = crmProxy;
            _restClient = new RestClient(crmProxy);
        }

        private string session
        {
            get { return _crmProxy.CrmUserSession.id; }
        }

        /// <summary>
        /// One page of the module's records that match the where clause. linkNameToFieldsArray
        /// asks for related records too, e.g. { name = "notes", value = new[] { "id", "filename" } }.
        /// </summary>
        public Task<eGetEntryListResult> GetEntryList(string module, string where, string orderBy, int offset, bool deleted, string[] fields, object[] linkNameToFieldsArray = null)
        {
            return _restClient.GetResponse<eGetEntryListResult>("get_entry_list", new
            {
                session,
                module_name = module,
                query = where,
                order_by = orderBy,
                offset,
                select_fields = fields,
                link_name_to_fields_array = linkNameToFieldsArray ?? new object[0],
                max_results = PageSize,
                deleted
            });
        }

        /// <summary>
        /// The entry's value of the field, or null when the entry does not carry it.
        /// </summary>
        public string GetValueByKey(eEntryValue entry, string key)
        {
            var nameValue = (entry.NameValues ?? new eNameValue[0]).FirstOrDefault(x => x.name == key);
            if (nameValue == null && key == "id")
            {
                return entry.id;
            }
            return nameValue?.value;
        }

        /// <summary>
        /// Creates the record, or updates it when the values carry the id of an existing one.
        /// </summary>
        public Task<eSetEntryResult> SetEntry(string module, eNameValue[] values)
        {
            return _restClient.GetResponse<eSetEntryResult>("set_entry", new { session, module_name = module, name_value_list = values });
        }

        public Task<List<eField>> GetFields(string module)
        {
            return _restClient.GetResponse<List<eField>>("get_module_fields", new { session, module_name = module });
        }

        /// <summary>
        /// Relates the records to the module's record through its link field, in the given role.
        /// </summary>
        public Task SetRelationshipNameValueList(string module, string id, string linkFieldName, List<string> relatedIds, string relationshipName, string role)
        {
            return _restClient.GetResponse<JObject>("set_relationship", new
            {
                session,
                module_name = module,
                module_id = id,
                link_field_name = linkFieldName,
                related_ids = relatedIds,
                relationship_name = relationshipName,
                role
            });
        }

        /// <summary>
        /// Stores the file as a note attached to the email.
        /// </summary>
        public async Task UploadAttachment(clsEmailAttachments attachment, string emailId)
        {
            if (attachment.FileContentInBase64String == null)
            {
                throw new SugarAttachmentsSendingException();
            }
            var note = await SetEntry("Notes", new[]
            {
                new eNameValue { name = "name", value = attachment.DisplayName },
                new eNameValue { name = "filename", value = attachment.DisplayName },
                new eNameValue { name = "parent_type", value = "Emails" },
                new eNameValue { name = "parent_id", value = emailId },
                new eNameValue { name = "assigned_user_id", value = _crmProxy.GetUserId() }
            }).ConfigureAwait(false);
            await _restClient.GetResponse<JObject>("set_note_attachment", new
            {
                session,
                note = new
                {
                    id = note.id,
                    filename = attachment.DisplayName,
                    file = Convert.ToBase64String(attachment.FileContentInBase64String)
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The file attached to the note.
        /// </summary>
        public async Task<clsEmailAttachments> GetNoteAttachment(string noteId)
        {
            var answer = await _restClient.GetResponse<JObject>("get_note_attachment", new { session, id = noteId }).ConfigureAwait(false);
            var noteAttachment = answer["note_attachment"];
            return new clsEmailAttachments
            {
                DisplayName = (string)noteAttachment["filename"],
                FileContentInBase64String = Convert.FromBase64String((string)noteAttachment["file"])
            };
        }

        public void Cancel()
        {
            _restClient.Cancel();
        }
    }
}
