/*
 * Holds the answer to saving a record: its id and any error.
 */
namespace SyriBex.RESTObjects
{
    public class eSetEntryResult
    {
        public string id { get; set; }
        public eErrorValue error { get; set; }
    }
}
