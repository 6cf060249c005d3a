/*
 * CrmStandIn: stands in for the CRM server ("ElrorenCRM") that the ElveRen add-in talks to.
 * The real server cannot be had, so this small server answers the add-in's requests from data
 * it keeps in memory (one System.Data.DataTable per module). Nothing is canned: every answer is
 * computed from the stored rows.
 *
 * Transport
 *   HttpListener on http://127.0.0.1:<port>/. The add-in POSTs to
 *   <crm address>/service/crmDMSMobile/rest.php (any path ending in rest.php is accepted) with
 *   Content-Type application/x-www-form-urlencoded; charset=utf-8 and the body fields
 *     method         the method name below
 *     input_type     JSON
 *     response_type  JSON
 *     rest_data      a JSON object with the method's fields
 *   The answer is HTTP 200, application/json; charset=utf-8, the JSON result.
 *
 * Errors (answered at the top level instead of the result)
 *   {"name": "...", "number": <int>, "description": "..."}
 *     Invalid Login       10  wrong user name or password
 *     Invalid Session ID  11  rest_data.session is not a live session (every method but login)
 *     Unknown method      20  a method not listed below
 *     Invalid query       40  anything else that fails; description = the exception's message
 *
 * Users
 *   Given on the command line as name:password[:Module,Module,...]. Without the module list the
 *   user has edit and view rights on every module of the list in get_modules_access; with it only
 *   on the listed modules (an empty list means no rights). Every user is also a row of the
 *   "Users" table (id, user_name, first_name = name, last_name "", status "Active",
 *   timezone_offset "00:00:00").
 *
 * Records
 *   Every table has the columns id, name, deleted (Int32, default 0), date_entered,
 *   date_modified, assigned_user_id and created_by; other columns (strings) appear when a field
 *   is first written or named in a query. Dates are UTC strings "yyyy-MM-dd HH:mm:ss".
 *
 * Methods (rest_data -> result)
 *   login                    {credentials: {username, password, remember}}
 *                            -> {"SessionID": "<guid without dashes>"}
 *   logout                   {session} -> {} (the session is dropped)
 *   get_user_id              {session} -> "<the user's id>"
 *   get_user_timezone_offset {session} -> "00:00:00" (the user's Users.timezone_offset)
 *   get_modules_access       {session} -> [{"Name": "<module>", "edit": bool, "view": bool}, ...]
 *                            for Accounts, Contacts, Leads, Prospects, Cases, Bugs,
 *                            Opportunities, Calls, Meetings, Tasks, Notes, Emails,
 *                            EmailAddresses and Users
 *   get_entry_list           {session, module_name, query, order_by, offset, select_fields,
 *                             link_name_to_fields_array: [{name: "<link>", value: [fields]}],
 *                             max_results (default 20), deleted}
 *                            -> {"result_count", "total_count", "next_offset",
 *                                "entry_list": [{"id", "module_name",
 *                                                "name_value_list": [{"name", "value"}]}],
 *                                "relationship_list": [{"<link>": [entry, ...]}, ...]}
 *                            query is a where clause such as
 *                            accounts.name LIKE 'O''Neil%'; the "table." prefixes outside
 *                            string literals are dropped and the rest is run by
 *                            DataTable.Select. order_by (e.g. "date_entered DESC") is the sort.
 *                            Rows with deleted = 1 are left out unless deleted is true. Paging
 *                            skips offset rows and takes max_results; total_count counts all
 *                            matches; next_offset = offset + result_count. Empty select_fields
 *                            means every column. relationship_list (only when links are asked
 *                            for) has one object per entry: for link L the rows of the module
 *                            whose lowercase name is L whose parent_id is the entry's id, plus
 *                            the rows joined to the entry by set_relationship.
 *   set_entry                {session, module_name, name_value_list: [{name, value}]}
 *                            -> {"id": "<id>"}; an existing id updates, an unknown id creates
 *                            that row, no id creates a row with a new guid. date_modified is
 *                            set to now unless update_date_modified = "0" comes with a
 *                            date_modified value. A value "none" (a date the add-in has not
 *                            got) is stored empty.
 *   get_module_fields        {session, module_name}
 *                            -> [{"name": "<field>", "options": ["...", ...]}, ...]
 *   set_relationship         {session, module_name, module_id, link_field_name, related_ids,
 *                             relationship_name, role} -> {"created": <count of new links>}
 *   set_note_attachment      {session, note: {id, filename, file (base64)}} -> {"id": "<note id>"}
 *   get_note_attachment      {session, id}
 *                            -> {"note_attachment": {"id", "filename", "file" (base64)}}
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CrmStandIn
{
    /// <summary>The stand-in CRM server. Usable in-process: construct, Start, read the tables, Stop.</summary>
    public class CrmServer : IDisposable
    {
        /// <summary>The modules get_modules_access reports.</summary>
        public static readonly string[] Modules =
        {
            "Accounts", "Contacts", "Leads", "Prospects", "Cases", "Bugs", "Opportunities",
            "Calls", "Meetings", "Tasks", "Notes", "Emails", "EmailAddresses", "Users"
        };

        /// <summary>The schema's fields that carry option lists, per module.</summary>
        static readonly Dictionary<string, Dictionary<string, string[]>> Schema =
            new Dictionary<string, Dictionary<string, string[]>>(StringComparer.OrdinalIgnoreCase)
            {
                ["Meetings"] = new Dictionary<string, string[]>
                {
                    ["status"] = new[] { "Planned", "Held", "Not Held" }
                },
                ["Calls"] = new Dictionary<string, string[]>
                {
                    ["status"] = new[] { "Planned", "Held", "Not Held" },
                    ["direction"] = new[] { "Inbound", "Outbound" }
                },
                ["Tasks"] = new Dictionary<string, string[]>
                {
                    ["status"] = new[] { "Not Started", "In Progress", "Completed", "Pending Input", "Deferred" },
                    ["priority"] = new[] { "High", "Medium", "Low" }
                },
                ["Accounts"] = new Dictionary<string, string[]>
                {
                    ["account_type"] = new[] { "Analyst", "Competitor", "Customer", "Integrator", "Investor", "Partner", "Press", "Prospect", "Reseller", "Other" }
                },
                ["Leads"] = new Dictionary<string, string[]>
                {
                    ["status"] = new[] { "New", "Assigned", "In Process", "Converted", "Recycled", "Dead" },
                    ["category_c"] = new[] { "Hot", "Warm", "Cold" }
                }
            };

        static readonly string[] StandardColumns =
        {
            "id", "name", "deleted", "date_entered", "date_modified", "assigned_user_id", "created_by"
        };

        class User
        {
            public string Name;
            public string Password;
            public string Id;
            public HashSet<string> Rights; // null: every module
        }

        class CrmError : Exception
        {
            public readonly string Name;
            public readonly int Number;

            public CrmError(string name, int number, string description)
                : base(description)
            {
                Name = name;
                Number = number;
            }
        }

        readonly object sync = new object();
        readonly Dictionary<string, DataTable> tables = new Dictionary<string, DataTable>(StringComparer.OrdinalIgnoreCase);
        readonly DataTable relationships = new DataTable("relationships");
        readonly Dictionary<string, string[]> attachments = new Dictionary<string, string[]>(); // note id -> filename, base64
        readonly Dictionary<string, User> users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, User> sessions = new Dictionary<string, User>();
        readonly Dictionary<string, Func<JObject, User, JToken>> methods;
        HttpListener listener;
        Thread acceptThread;

        public int Port { get; }

        public string Url
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public CrmServer(int port, IEnumerable<string> userSpecs)
        {
            Port = port;
            foreach (var column in new[] { "module", "id", "link", "related_id", "role", "relationship_name" })
            {
                relationships.Columns.Add(column, typeof(string));
            }
            methods = new Dictionary<string, Func<JObject, User, JToken>>
            {
                ["logout"] = Logout,
                ["get_user_id"] = (d, u) => new JValue(u.Id),
                ["get_user_timezone_offset"] = GetUserTimezoneOffset,
                ["get_modules_access"] = GetModulesAccess,
                ["get_entry_list"] = GetEntryList,
                ["set_entry"] = SetEntry,
                ["get_module_fields"] = GetModuleFields,
                ["set_relationship"] = SetRelationship,
                ["set_note_attachment"] = SetNoteAttachment,
                ["get_note_attachment"] = GetNoteAttachment
            };
            foreach (var spec in userSpecs ?? Enumerable.Empty<string>())
            {
                AddUser(spec);
            }
        }

        void AddUser(string spec)
        {
            var parts = spec.Split(new[] { ':' }, 3);
            if (parts.Length < 2 || parts[0].Length == 0)
            {
                throw new ArgumentException("A user is name:password[:Module,Module,...], not " + spec);
            }
            var user = new User { Name = parts[0], Password = parts[1], Id = Guid.NewGuid().ToString() };
            if (parts.Length == 3)
            {
                user.Rights = new HashSet<string>(
                    parts[2].Split(',').Select(m => m.Trim()).Where(m => m.Length > 0),
                    StringComparer.OrdinalIgnoreCase);
            }
            users[user.Name] = user;
            Save("Users", new List<KeyValuePair<string, string>>
            {
                Pair("id", user.Id),
                Pair("user_name", user.Name),
                Pair("first_name", user.Name),
                Pair("last_name", ""),
                Pair("status", "Active"),
                Pair("timezone_offset", "00:00:00")
            }, user);
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "CrmStandIn" };
            acceptThread.Start();
        }

        public void Stop()
        {
            var l = listener;
            listener = null;
            if (l == null)
            {
                return;
            }
            try
            {
                l.Stop();
                l.Close();
            }
            catch (ObjectDisposedException)
            {
            }
            if (acceptThread != null && acceptThread != Thread.CurrentThread)
            {
                acceptThread.Join(2000);
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>The table of a module, created (with the standard columns) when absent.</summary>
        public DataTable Table(string module)
        {
            lock (sync)
            {
                string name = Modules.FirstOrDefault(m => string.Equals(m, module, StringComparison.OrdinalIgnoreCase)) ?? module;
                DataTable table;
                if (!tables.TryGetValue(name, out table))
                {
                    table = new DataTable(name);
                    foreach (var column in StandardColumns)
                    {
                        EnsureColumn(table, column);
                    }
                    tables[name] = table;
                }
                return table;
            }
        }

        /// <summary>The base64 content stored for a note, or null.</summary>
        public string AttachmentOf(string noteId)
        {
            lock (sync)
            {
                string[] attachment;
                return noteId != null && attachments.TryGetValue(noteId, out attachment) ? attachment[1] : null;
            }
        }

        void AcceptLoop()
        {
            var l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = l.GetContext();
                }
                catch (Exception)
                {
                    break;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (!path.EndsWith("rest.php", StringComparison.OrdinalIgnoreCase))
                {
                    Reply(context, 404, Error("Unknown method", 20, "No service at " + path));
                    return;
                }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                var fields = ParseForm(body);
                string method;
                string restData;
                fields.TryGetValue("method", out method);
                fields.TryGetValue("rest_data", out restData);
                Reply(context, 200, Call(method, restData));
            }
            catch (Exception e)
            {
                try
                {
                    Reply(context, 200, Error("Invalid query", 40, e.Message));
                }
                catch (Exception)
                {
                }
            }
        }

        static Dictionary<string, string> ParseForm(string text)
        {
            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (text ?? "").Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int eq = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
                fields[key] = value;
            }
            return fields;
        }

        static void Reply(HttpListenerContext context, int status, JToken result)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(result.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        static JObject Error(string name, int number, string description)
        {
            return new JObject
            {
                ["name"] = name,
                ["number"] = number,
                ["description"] = description
            };
        }

        /// <summary>Runs one method on its rest_data text and gives the JSON answer (or error).</summary>
        public JToken Call(string method, string restData)
        {
            try
            {
                JObject data = ParseRestData(restData);
                lock (sync)
                {
                    if (method == "login")
                    {
                        return Login(data);
                    }
                    Func<JObject, User, JToken> handler;
                    if (method == null || !methods.TryGetValue(method, out handler))
                    {
                        throw new CrmError("Unknown method", 20, "Unknown method " + method);
                    }
                    string session = Str(data, "session");
                    User user;
                    if (session.Length == 0 || !sessions.TryGetValue(session, out user))
                    {
                        throw new CrmError("Invalid Session ID", 11, "The session ID is invalid");
                    }
                    return handler(data, user);
                }
            }
            catch (CrmError e)
            {
                return Error(e.Name, e.Number, e.Message);
            }
            catch (Exception e)
            {
                return Error("Invalid query", 40, e.Message);
            }
        }

        static JObject ParseRestData(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new JObject();
            }
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                var token = JToken.ReadFrom(reader);
                var data = token as JObject;
                if (data == null)
                {
                    throw new CrmError("Invalid query", 40, "rest_data is not a JSON object");
                }
                return data;
            }
        }

        JToken Login(JObject data)
        {
            var credentials = data["credentials"] as JObject;
            string name = Str(credentials, "username");
            string password = Str(credentials, "password");
            User user;
            if (!users.TryGetValue(name, out user) || user.Password != password)
            {
                throw new CrmError("Invalid Login", 10, "Login attempt failed please check the username and password");
            }
            string session = Guid.NewGuid().ToString("N");
            sessions[session] = user;
            return new JObject { ["SessionID"] = session };
        }

        JToken Logout(JObject data, User user)
        {
            sessions.Remove(Str(data, "session"));
            return new JObject();
        }

        JToken GetUserTimezoneOffset(JObject data, User user)
        {
            DataRow row = FindById(Table("Users"), user.Id);
            string offset = row == null ? "" : Text(row, "timezone_offset");
            return new JValue(offset.Length == 0 ? "00:00:00" : offset);
        }

        JToken GetModulesAccess(JObject data, User user)
        {
            var result = new JArray();
            foreach (var module in Modules)
            {
                bool allowed = user.Rights == null || user.Rights.Contains(module);
                result.Add(new JObject { ["Name"] = module, ["edit"] = allowed, ["view"] = allowed });
            }
            return result;
        }

        JToken GetEntryList(JObject data, User user)
        {
            string module = Str(data, "module_name");
            if (module.Length == 0)
            {
                throw new CrmError("Invalid query", 40, "module_name is empty");
            }
            DataTable table = Table(module);
            int offset = Math.Max(0, Int(data, "offset", 0));
            int max = Int(data, "max_results", 20);
            if (max <= 0)
            {
                max = 20;
            }
            bool withDeleted = Bool(data, "deleted");
            var selectFields = Strings(data["select_fields"]);
            var links = new List<KeyValuePair<string, List<string>>>();
            foreach (var link in (data["link_name_to_fields_array"] as JArray) ?? new JArray())
            {
                string name = Str(link as JObject, "name");
                if (name.Length > 0)
                {
                    links.Add(new KeyValuePair<string, List<string>>(name, Strings(link["value"])));
                }
            }

            var matches = Find(table, Str(data, "query"), Str(data, "order_by"))
                .Where(r => withDeleted || !IsDeleted(r))
                .ToList();
            var page = matches.Skip(offset).Take(max).ToList();

            var entries = new JArray();
            var related = new JArray();
            foreach (var row in page)
            {
                entries.Add(Entry(row, table.TableName, selectFields));
                if (links.Count > 0)
                {
                    var linked = new JObject();
                    foreach (var link in links)
                    {
                        var list = new JArray();
                        foreach (var other in Related(table.TableName, Text(row, "id"), link.Key))
                        {
                            list.Add(Entry(other, other.Table.TableName, link.Value));
                        }
                        linked[link.Key] = list;
                    }
                    related.Add(linked);
                }
            }
            var result = new JObject
            {
                ["result_count"] = page.Count,
                ["total_count"] = matches.Count,
                ["next_offset"] = offset + page.Count,
                ["entry_list"] = entries
            };
            if (links.Count > 0)
            {
                result["relationship_list"] = related;
            }
            return result;
        }

        /// <summary>Runs a where clause and sort order of the add-in on a table.</summary>
        static DataRow[] Find(DataTable table, string query, string orderBy)
        {
            string filter = CrmQuery.DropPrefixes(query).Trim();
            string sort = CrmQuery.DropPrefixes(orderBy).Trim();
            foreach (var column in CrmQuery.ColumnNames(filter).Concat(CrmQuery.ColumnNames(sort)))
            {
                EnsureColumn(table, column);
            }
            try
            {
                return table.Select(filter, sort);
            }
            catch (Exception e)
            {
                throw new CrmError("Invalid query", 40, e.Message);
            }
        }

        /// <summary>
        /// The rows related to an entry under a link name: rows of the link's module whose
        /// parent_id is the entry, and rows joined to it by set_relationship (either way round).
        /// </summary>
        List<DataRow> Related(string module, string id, string link)
        {
            var result = new List<DataRow>();
            string target = LinkModule(link);
            if (target == null)
            {
                return result;
            }
            DataTable table = Table(target);
            if (table.Columns.Contains("parent_id"))
            {
                result.AddRange(table.Rows.Cast<DataRow>().Where(r => Text(r, "parent_id") == id));
            }
            foreach (DataRow join in relationships.Rows)
            {
                string otherId = null;
                if (Same(Text(join, "module"), module) && Text(join, "id") == id && Same(Text(join, "link"), link))
                {
                    otherId = Text(join, "related_id");
                }
                else if (Same(Text(join, "module"), target) && Text(join, "related_id") == id
                    && Same(LinkModule(Text(join, "link")), module))
                {
                    otherId = Text(join, "id");
                }
                DataRow other = otherId == null ? null : FindById(table, otherId);
                if (other != null && !result.Contains(other))
                {
                    result.Add(other);
                }
            }
            return result.Where(r => !IsDeleted(r)).ToList();
        }

        /// <summary>
        /// The module a link name points at: the one whose lowercase name is the link, or its plural
        /// ("emailaddress" -> EmailAddresses).
        /// </summary>
        string LinkModule(string link)
        {
            string key = (link ?? "").Replace("_", "").ToLowerInvariant();
            return Modules.Concat(tables.Keys)
                .FirstOrDefault(m => new[] { key, key + "s", key + "es" }.Contains(m.Replace("_", "").ToLowerInvariant()));
        }

        JToken SetEntry(JObject data, User user)
        {
            string module = Str(data, "module_name");
            if (module.Length == 0)
            {
                throw new CrmError("Invalid query", 40, "module_name is empty");
            }
            return new JObject { ["id"] = Save(module, NameValues(data["name_value_list"]), user) };
        }

        /// <summary>Creates or updates one row (the rules of set_entry) and gives its id.</summary>
        string Save(string module, List<KeyValuePair<string, string>> pairs, User user)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var order = new List<string>();
            foreach (var pair in pairs)
            {
                if (!values.ContainsKey(pair.Key))
                {
                    order.Add(pair.Key);
                }
                values[pair.Key] = pair.Value;
            }
            DataTable table = Table(module);
            string id;
            values.TryGetValue("id", out id);
            DataRow row = string.IsNullOrEmpty(id) ? null : FindById(table, id);
            bool create = row == null;
            if (create)
            {
                row = table.NewRow();
                row["id"] = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
            }
            string keep;
            string modified;
            bool keepModified = values.TryGetValue("update_date_modified", out keep) && keep == "0"
                && values.TryGetValue("date_modified", out modified) && !string.IsNullOrEmpty(modified);
            foreach (var name in order)
            {
                if (Same(name, "id") || Same(name, "update_date_modified"))
                {
                    continue;
                }
                EnsureColumn(table, name);
                // The add-in writes "none" for a date it has not got; the record keeps no date.
                SetValue(row, name, values[name] == "none" ? "" : values[name]);
            }
            string now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (create && Text(row, "date_entered").Length == 0)
            {
                row["date_entered"] = now;
            }
            if (create && Text(row, "created_by").Length == 0 && user != null)
            {
                row["created_by"] = user.Id;
            }
            if (!keepModified)
            {
                row["date_modified"] = now;
            }
            if (create)
            {
                table.Rows.Add(row);
            }
            return Text(row, "id");
        }

        JToken GetModuleFields(JObject data, User user)
        {
            string module = Str(data, "module_name");
            var result = new JArray();
            var named = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string[]> fields;
            if (Schema.TryGetValue(module, out fields))
            {
                foreach (var field in fields)
                {
                    named.Add(field.Key);
                    result.Add(new JObject { ["name"] = field.Key, ["options"] = new JArray(field.Value) });
                }
            }
            foreach (DataColumn column in Table(module).Columns)
            {
                if (named.Add(column.ColumnName))
                {
                    result.Add(new JObject { ["name"] = column.ColumnName, ["options"] = new JArray() });
                }
            }
            return result;
        }

        JToken SetRelationship(JObject data, User user)
        {
            string module = Str(data, "module_name");
            string id = Str(data, "module_id");
            string link = Str(data, "link_field_name");
            if (module.Length == 0 || id.Length == 0 || link.Length == 0)
            {
                throw new CrmError("Invalid query", 40, "module_name, module_id and link_field_name are needed");
            }
            var relatedIds = Strings(data["related_ids"]);
            int created = 0;
            foreach (var relatedId in relatedIds.Where(r => r.Length > 0))
            {
                bool known = relationships.Rows.Cast<DataRow>().Any(r =>
                    Same(Text(r, "module"), module) && Text(r, "id") == id
                    && Same(Text(r, "link"), link) && Text(r, "related_id") == relatedId);
                if (!known)
                {
                    relationships.Rows.Add(module, id, link, relatedId, Str(data, "role"), Str(data, "relationship_name"));
                    created++;
                }
            }
            return new JObject { ["created"] = created };
        }

        JToken SetNoteAttachment(JObject data, User user)
        {
            var note = data["note"] as JObject;
            string id = Str(note, "id");
            string filename = Str(note, "filename");
            string file = Str(note, "file");
            if (id.Length == 0)
            {
                throw new CrmError("Invalid query", 40, "The note has no id");
            }
            Convert.FromBase64String(file);
            attachments[id] = new[] { filename, file };
            Save("Notes", new List<KeyValuePair<string, string>> { Pair("id", id), Pair("filename", filename) }, user);
            return new JObject { ["id"] = id };
        }

        JToken GetNoteAttachment(JObject data, User user)
        {
            string id = Str(data, "id");
            string[] attachment;
            if (!attachments.TryGetValue(id, out attachment))
            {
                throw new CrmError("Invalid query", 40, "The note " + id + " has no attachment");
            }
            return new JObject
            {
                ["note_attachment"] = new JObject
                {
                    ["id"] = id,
                    ["filename"] = attachment[0],
                    ["file"] = attachment[1]
                }
            };
        }

        static JObject Entry(DataRow row, string module, List<string> fields)
        {
            var names = fields.Count == 0
                ? row.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList()
                : fields;
            var list = new JArray();
            foreach (var name in names)
            {
                list.Add(new JObject { ["name"] = name, ["value"] = Text(row, name) });
            }
            return new JObject
            {
                ["id"] = Text(row, "id"),
                ["module_name"] = module,
                ["name_value_list"] = list
            };
        }

        static void EnsureColumn(DataTable table, string name)
        {
            if (table.Columns.Contains(name))
            {
                return;
            }
            if (Same(name, "deleted"))
            {
                table.Columns.Add(new DataColumn(name, typeof(int)) { DefaultValue = 0 });
            }
            else
            {
                table.Columns.Add(name, typeof(string));
            }
        }

        static void SetValue(DataRow row, string name, string value)
        {
            if (row.Table.Columns[name].DataType == typeof(int))
            {
                int number;
                if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    number = string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
                }
                row[name] = number;
            }
            else
            {
                row[name] = value ?? "";
            }
        }

        static DataRow FindById(DataTable table, string id)
        {
            return table.Rows.Cast<DataRow>().FirstOrDefault(r => Text(r, "id") == id);
        }

        static bool IsDeleted(DataRow row)
        {
            object value = row["deleted"];
            return value is int && (int)value == 1;
        }

        static string Text(DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column))
            {
                return "";
            }
            object value = row[column];
            return value == null || value == DBNull.Value ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        static KeyValuePair<string, string> Pair(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        /// <summary>name_value_list as [{name, value}].</summary>
        static List<KeyValuePair<string, string>> NameValues(JToken token)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            foreach (var item in (token as JArray) ?? new JArray())
            {
                var pair = item as JObject;
                string name = Str(pair, "name");
                if (name.Length > 0)
                {
                    pairs.Add(Pair(name, Str(pair, "value")));
                }
            }
            return pairs;
        }

        static string Str(JObject data, string name)
        {
            return data == null ? "" : Scalar(data[name]);
        }

        static string Scalar(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
            {
                return "";
            }
            if (token.Type == JTokenType.Boolean)
            {
                return (bool)token ? "1" : "0";
            }
            var value = token as JValue;
            return value != null ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : token.ToString(Formatting.None);
        }

        static int Int(JObject data, string name, int fallback)
        {
            int number;
            return int.TryParse(Str(data, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : fallback;
        }

        static bool Bool(JObject data, string name)
        {
            string value = Str(data, name);
            return value == "1" || Same(value, "true");
        }

        static List<string> Strings(JToken token)
        {
            return ((token as JArray) ?? new JArray()).Select(Scalar).Where(s => s.Length > 0).ToList();
        }
    }
}
