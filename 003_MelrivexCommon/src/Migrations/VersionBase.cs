/*
 * Upgrade steps name their target version and add commands to a given transaction.
 */
using System;
using System.Data.SQLite;

namespace Melrivex.Common.Migrations
{
    public abstract class VersionBase
    {
        public abstract Version UpgradeVersion { get; }

        public abstract void Upgrade(ManagedTransaction trans);
    }
}
