/*
 * Process-wide map from storage file name to serialised JSON, kept only in memory.
 */
using System.Collections.Generic;

namespace Melrivex.Common
{
    public static class InMemoryStore
    {
        public static Dictionary<string, string> Values = new Dictionary<string, string>();
    }
}
