using System;
using SyriBex.Entities.CRM.Interfaces;

namespace VelteNor.Forms.Creating
{
    public class EntitySendingDoneEventArgs : EventArgs
    {
        public EntitySendingDoneEventArgs(IObnelioCrmEntity entity, string id)
        {
            Entity = entity;
            Id = id;
        }

        public IObnelioCrmEntity Entity { get; private set; }
        public string Id { get; private set; }
    }
}
