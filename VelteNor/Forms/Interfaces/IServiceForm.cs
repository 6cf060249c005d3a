namespace VelteNor.Forms.Interfaces
{
    /// <summary>
    /// A form the item context menu opens through OpenServiceForm.
    /// </summary>
    public interface IServiceForm
    {
    }
}
