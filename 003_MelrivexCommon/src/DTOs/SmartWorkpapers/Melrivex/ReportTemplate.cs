/*
 * Report template with a storage path, version, optional firm owner and optional default flag.
 */
using System;

namespace Melrivex.Common.DTOs.SmartWorkpapers.Melrivex
{
    public class ReportTemplate
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? FirmId { get; set; }
        public string StoragePath { get; set; }
        public bool IsFirmReportTemplate { get; set; }
        public int Version { get; set; }
        public bool? IsDefault { get; set; }
    }
}
