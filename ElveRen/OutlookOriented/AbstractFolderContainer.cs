/*
 * Holds a display name together with an Outlook folder and a recipient. The generic base leaves
 * releasing them to subclasses, and FolderContainer does this for the Outlook interop types.
 */
using System;
using System.Runtime.InteropServices;
using Outlook = Microsoft.Office.Interop.Outlook;
using Utils;

namespace ElveRen.OutlookOriented
{
    public abstract class AbstractFolderContainer<TRecipient, TFolder> : IDisposable
    {
        public string DisplayName { get; set; }
        public TFolder Folder { get; set; }
        public TRecipient Recipient { get; set; }

        public abstract void Dispose();
    }

    public class FolderContainer : AbstractFolderContainer<Outlook.Recipient, Outlook.MAPIFolder>
    {
        public override void Dispose()
        {          
            // Only references that are not null are cleared, the folder before the recipient;
            // DisplayName needs no release.
            if (Folder != null) CleaningUtil.Clear(Folder, "folder");
            if (Recipient != null) CleaningUtil.Clear(Recipient, "recipient");
        }
    }
}
