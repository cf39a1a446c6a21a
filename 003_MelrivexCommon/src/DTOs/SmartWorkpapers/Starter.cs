/*
 * Starter item for a product and period, with a storage path and an optional owning firm.
 */
using System;

namespace Melrivex.Common.DTOs.SmartWorkpapers
{
    public class Starter
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
        public Guid ProductId { get; set; }
        public Guid? FirmId { get; set; }
        public DateTime PeriodDate { get; set; }
        public string StoragePath { get; set; }
        /// <summary>
        /// Defaults to false when the property is not set.
        /// </summary>
        public bool IsFirmStarter { get; set; } = false;
    }
}
