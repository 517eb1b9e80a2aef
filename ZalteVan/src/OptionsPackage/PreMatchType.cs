/*
 * Enum of three modes, valued 0, 1 and 2 in declared order.
 */
namespace ZalteVan.OptionsPackage
{
    /// <summary>
    /// 预检模式
    /// </summary>
    public enum PreMatchType
    {
        仅首字符,
        包含中文,
        不检查
    }
}
