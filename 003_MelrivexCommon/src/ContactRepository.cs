/*
 * Reads contacts through the sorting repository base and adds a lookup by entity and contact type.
 * The lookup refuses an unsaved entity (Id 0) or the Unspecified type, and only then queries with
 * EntityId and ContactType as match criteria.
 */
using Melrivex.Common;
using System;
using System.Collections.Generic;
using Dapper;
using System.Data.SQLite;
using Serilog;

namespace Melrivex.Common
{
    public sealed class ContactRepository : SortRepository<Contact>
    {
        public ContactRepository()
            : base("Contacts")
        {

        }

        public IEnumerable<Contact> Find(Entity entity, ContactType contactType)
        {
            if (entity.Id == 0)
                throw new Exception("Cannot find contacts for an unsaved entity");
            if (contactType == ContactType.Unspecified)
                throw new Exception("Cannot find contacts of an 'unspecified' type");
            return base.Find(new { EntityId = entity.Id, ContactType = contactType });
        }
    }
}
