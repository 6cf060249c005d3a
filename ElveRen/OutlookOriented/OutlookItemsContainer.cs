using System;
using System.Collections.Generic;
using SyriBex.Entities.OUTLOOK.Interfaces;
using Utils;

namespace ElveRen.OutlookOriented
{
    /// <summary>
    /// The items of one folder as the synchronisation sees them; Dispose releases the mail client
    /// items behind them.
    /// </summary>
    public class OutlookItemsContainer : IDisposable
    {
        public List<IOutlookItem> Items { get; private set; } = new List<IOutlookItem>();

        public void Dispose()
        {
            Items.ForEach(x => CleaningUtil.Clear(x.GetOlItem(), "synchronized item"));
        }
    }
}
