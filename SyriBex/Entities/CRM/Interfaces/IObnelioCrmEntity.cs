namespace SyriBex.Entities.CRM.Interfaces
{
    /// <summary>
    /// Any record the add-in sends to or reads from the CRM.
    /// </summary>
    public interface IObnelioCrmEntity
    {
    }
}
