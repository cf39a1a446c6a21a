/*
 * Role with an integer id and a name.
 */
namespace Melrivex.Common.DTOs.SmartWorkpapers
{
    public class Role
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
