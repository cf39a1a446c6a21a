/*
 * Policy with its paragraphs, version, optional firm owner and master policy link, and an optional
 * update flag.
 */
using System;
using System.Collections.Generic;

namespace Melrivex.Common.DTOs.SmartWorkpapers.Melrivex
{
    public class Policy
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public Guid? FirmId { get; set; }
        public int Version { get; set; }
        public Guid? MasterPolicyId { get; set; }
        public IEnumerable<Paragraph> Paragraphs { get; set; }
        /// <summary>
        /// Computed rather than stored: true whenever FirmId has a value, and false when it is
        /// null.
        /// </summary>
        public bool IsFirmPolicy => FirmId != null;
        public bool? HasUpdate { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
