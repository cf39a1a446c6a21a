/*
 * Lists depreciation methods with distinct power-of-two values from 0x1 to 0x20, and None as 0.
 * The later members are alternate names that reuse an existing value. Because an alias shares its
 * target's number, comparisons cannot tell the two apart.
 */
using System.ComponentModel;

namespace Melrivex.Common
{
    public enum DepreciationMethod
    {
        [Description("")]
        None = 0x0,
        [Description("Prime Cost")]
        PrimeCost = 0x1,        
        [Description("Diminishing Value")]
        DimishingValue = 0x2,
        Pool = 0x4,
        [Description("Immediate Write Off")]
        ImmediateWriteOff = 0x8,
        Manual = 0x10,
        [Description("Capital Works Deductions")]
        CapitalWorksDeductions = 0x20,
        /// <summary>
        /// WrittenOffImmediately, PrimeCostImmediateWrite and DiminishingPool all equal Pool (0x4),
        /// so they compare equal to Pool and to each other.
        /// </summary>
        WrittenOffImmediately = Pool,
        PrimeCostImmediateWrite = Pool,
        [Description("Immediate Write Off")]
        Immediate = ImmediateWriteOff,
        DiminishingPool = Pool,
        [Description("Capital Works Deductions")]
        Div43 = CapitalWorksDeductions,
    }
}
