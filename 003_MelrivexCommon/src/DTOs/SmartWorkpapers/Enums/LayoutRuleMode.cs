/*
 * Lists the modes of a layout rule. The Descriptions give readable labels: RollUp collapses and
 * hides detail, and RollUpWithNote collapses and shows detail in a note.
 */
using System.ComponentModel;

namespace Melrivex.Common.DTOs.SmartWorkpapers.Enums
{
    public enum LayoutRuleMode
    {
        [Description("")]
        Unspecified,
        Expand,
        [Description("Collapse and hide detail")]
        RollUp,
        [Description("Collapse and show detail in note")]
        RollUpWithNote,
    }
}
