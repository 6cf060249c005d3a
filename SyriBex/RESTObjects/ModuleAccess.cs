namespace SyriBex.RESTObjects
{
    /// <summary>
    /// The user's rights on one CRM module.
    /// </summary>
    public class ModuleAccess
    {
        public string Name { get; set; }
        public bool edit { get; set; }
        public bool view { get; set; }
    }
}
