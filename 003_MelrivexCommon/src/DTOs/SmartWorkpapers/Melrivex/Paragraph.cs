/*
 * One numbered block of policy text.
 */
namespace Melrivex.Common.DTOs.SmartWorkpapers.Melrivex
{
    public class Paragraph
    {
        public int Id { get; set; }
        
        public string Content { get; set; }
    }
}
