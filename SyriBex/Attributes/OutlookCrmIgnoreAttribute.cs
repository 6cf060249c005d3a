using System;

namespace SyriBex.Attributes
{
    /// <summary>
    /// Marks an entity property that is read from the CRM but never filled from it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OutlookCrmIgnoreAttribute : Attribute
    {
    }
}
