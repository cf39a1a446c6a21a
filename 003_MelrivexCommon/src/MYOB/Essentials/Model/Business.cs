/*
 * A business record whose FormattedABN property builds a display form from the raw Abn string.
 */
using System;

namespace MYOB.Essentials.Model
{
    public class Business
    {
        public int Uid { get; set; }
        public string Name { get; set; }
        public string Abn { get; set; }

        public string FormattedABN
        {
            get
            {
                if (Abn != null)
                {
                    // Spaces are stripped first, so "12 345 678 901" and "12345678901" both have
                    // 11 characters and both come out as "12 345 678 901" in 2-3-3-3 groups.
                    var abn = Abn.Replace(" ", string.Empty);

                    if (abn.Length == 11)
                        return abn.Substring(0, 2) + " " + abn.Substring(2, 3) + " " + abn.Substring(5, 3) + " " + abn.Substring(8, 3);
                    else
                        return Abn;
                }
                // A null Abn gives null, not an empty string.
                return null;
            }
        }

        public string Status { get; set; }
        public Uri Uri { get; set; }

        public string FinancialYearStart { get; set; }
        public string FinancialYearEnd { get; set; }

    }
}
