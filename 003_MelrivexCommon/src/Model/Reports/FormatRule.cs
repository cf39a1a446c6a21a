/*
 * Holds one formatting rule for a worksheet range: whether foreground and fill apply, plus a
 * Border setting.
 */
using System;
using System.Xml.Serialization;

namespace Melrivex.Common.Model.Reports
{
    public class FormatRule
    {
        public int Id { get; set; }
        public string Worksheet { get; set; }
        public string Range { get; set; }

        public bool Foreground { get; set; }
        public bool Fill { get; set; }
        public Border Border { get; set; }
    }
}
