/*
 * Lets callers ask asynchronously whether an update is offered, returning its descriptor.
 */
using System.Threading.Tasks;

namespace AutoUpdatingModule.AutoUpdate.AutoUpdateHelper
{
    public interface IAutoUpdater
    {
        Task<UpdateDescriptor> LookUpForUpdates();
    }
}
