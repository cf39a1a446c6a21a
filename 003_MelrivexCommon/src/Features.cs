/*
 * Feature switches. Assets is fixed to true, so every check on it passes.
 */
namespace Melrivex.Common
{
    public static class Features
    {
        public static bool Assets => true;
    }
}
