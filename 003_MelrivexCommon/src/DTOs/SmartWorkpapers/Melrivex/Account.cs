/*
 * Account reference with a Guid id, an integer account number and a name.
 */
using System;

namespace Melrivex.Common.DTOs.SmartWorkpapers.Melrivex
{
    public class Account
    {
        public Guid Id { get; set; }
        public int AccountNo { get; set; }
        public string Name { get; set; }
    }
}
