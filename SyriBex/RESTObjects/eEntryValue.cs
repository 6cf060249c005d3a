using Newtonsoft.Json;

namespace SyriBex.RESTObjects
{
    /// <summary>
    /// One record of a list result: its id, module and field values.
    /// </summary>
    public class eEntryValue
    {
        public string id { get; set; }
        public string module_name { get; set; }

        [JsonProperty("name_value_list")]
        public eNameValue[] NameValues { get; set; }
    }
}
