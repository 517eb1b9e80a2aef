/*
 * Attribute allowed on properties only, carrying one integer Length that the constructor sets once
 * and nothing changes afterwards.
 */
using System;

namespace ZalteVan.Help
{
    /// <summary>
    /// 选项表格中单元格的长度
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class GridCellLengthAttribute : Attribute
    {
        public GridCellLengthAttribute(int length)
        {
            Length = length;
        }

        public int Length { get; }
    }
}
