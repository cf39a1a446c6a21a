/*
 * Contact roles, where Person is an alias sharing Responsible's value, 1.
 */
namespace Melrivex.Common
{
    public enum ContactType
    {
        Unspecified = 0,
        Responsible = 1,
        Person = Responsible
    }
}
