/*
 * Links a policy to a firm report setting, with a sort position, a default-inclusion flag and an
 * inactive flag.
 */
using System;
namespace Melrivex.Common.DTOs.SmartWorkpapers.Melrivex
{
    public class OrderedPolicy
    {
        public Guid Id { get; set; }
        public int FirmReportSettingId { get; set; }
        public Guid PolicyId { get; set; }
        public int SortOrder { get; set; }
        public bool IncludeByDefault { get; set; }
        public bool Inactive { get; set; }
        public Policy Policy { get; set; }
    }
}
