/*
 * Obsolete seeder over Platform entities that adds nothing to its EntitySeeder base.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

[Obsolete]
internal class LegacyFlags : EntitySeeder<Platform>
{
}
