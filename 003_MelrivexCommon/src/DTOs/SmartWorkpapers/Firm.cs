/*
 * Firm record with its id, name, creation time and an Address that ToString renders on one line.
 */
using System;

namespace Melrivex.Common.DTOs.SmartWorkpapers
{
    public class Firm
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime CreatedDate { get; set; }
        public Address Address { get; set; }
    }
}
