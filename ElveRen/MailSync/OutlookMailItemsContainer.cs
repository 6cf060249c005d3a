/*
 * Holds the ids and new MailItem objects that a load collects. Disposing it passes each new mail
 * to CleaningUtil.Clear.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using Utils;

namespace ElveRen.MailSync
{
    public class OutlookMailItemsContainer : IDisposable
    {
        public List<string> Ids { get; set; }
        public List<MailItem> NewMailsDetected { get; set; }

        public OutlookMailItemsContainer()
        {
            NewMailsDetected = new List<MailItem>();
            Ids = new List<string>();
        }
        #region IDisposable Support

        public void Dispose()
        {
            NewMailsDetected.ForEach(i => CleaningUtil.Clear(i, "new mail"));
        }
        #endregion
    }
}
