/*
 * A generic wrapper pairing a list of returned items with a Page value.
 */
using System.Collections.Generic;

namespace MYOB.Essentials.Model
{
    public class EssentialsResponse<T> where T : new()
    {
        public List<T> items { get; set; }
        public Page page { get; set; }
    }
}
