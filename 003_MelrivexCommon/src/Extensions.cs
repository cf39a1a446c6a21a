/*
 * Depth-first walks used to flatten account trees. Each one yields the parent first, then every
 * descendant in order, and stops where a child list is null. The ReportLine walk also adds, after
 * a line's subtree, a freshly created subtotal when the line has a COA id, and a major total when
 * its COA names one.
 */
using System;
using System.Collections.Generic;

namespace Melrivex.Common
{
	public static class Extensions
	{
		public static IEnumerable<Sorting> GetChildren(this Sorting parent)
		{
			yield return parent;
			if (parent.ChildAccounts != null)
			{
				foreach (Sorting child in parent.ChildAccounts)
				{
					foreach (Sorting c in child.GetChildren())
					{
						yield return c;
					}
				}
			}
		}
		public static IEnumerable<ReportLine> GetChildren(this ReportLine parent, EntityType entityType)
		{
			yield return parent;
			if (parent.SubAccounts != null)
			{
				foreach (ReportLine child in parent.SubAccounts)
				{
					foreach (ReportLine c in child.GetChildren(entityType))
					{
						yield return c;
					}
				}
			}
			if (parent.HasCOAId)
			{
				yield return Totals.CreateSubTotal(parent, entityType, null, null);
			}
			if (parent.COA != null && !string.IsNullOrEmpty(parent.COA.MasterTotals))
			{
				// MasterTotals must be the name of a MajorTotals member, or Enum.Parse throws.
				yield return Totals.CreateMajorTotal((MajorTotals)Enum.Parse(typeof(MajorTotals), parent.COA.MasterTotals), parent);
			}
		}
	}
}
