using System;
using System.ComponentModel;
using System.Threading.Tasks;
using SyriBex.EventArgs;

namespace SyriBex.Services
{
    /// <summary>
    /// Synchronises one CRM module with its mail client folder in every chosen direction.
    /// </summary>
    public interface IServiceProcessingUnit
    {
        string Name { get; set; }
        string Caption { get; set; }
        EventHandler<ProgressChangedEventArgs> ProgressChangedHandler { get; set; }
        EventHandler<MessageEventArgs> DirectionStartEventHandler { get; set; }
        EventHandler<MessageEventArgs> DirectionEndEventHandler { get; set; }

        Task Process();
    }
}
