/*
 * Holds a postal address and joins its filled parts into a single display line.
 */
using System;
using System.Linq;

namespace Melrivex.Common.DTOs.SmartWorkpapers
{
    public class Address
    {
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string State { get; set; }
        public string Suburb { get; set; }
        public string PostCode { get; set; }

        public override string ToString()
        {
            string[] array = new string[]{
                AddressLine1,
                AddressLine2,
                AddressLine3,
                State,
                Suburb,
                PostCode
            };
            // Null or empty parts are skipped, but whitespace-only parts are kept. When only
            // AddressLine1 and PostCode are set, the result is those two values separated by ", ".
            return String.Join(", ", array.Where(s => !String.IsNullOrEmpty(s)));
        }
    }
}
