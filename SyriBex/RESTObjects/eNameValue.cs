/*
 * Holds one field of a record: its name and its value as text.
 */
namespace SyriBex.RESTObjects
{
    public class eNameValue
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
