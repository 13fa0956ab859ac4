/*
 * Names the value type recorded with each message field.
 */
namespace Zalrilia.Messages
{
    /// <summary>
    /// 字段值类型
    /// </summary>
    public enum FieldValueType
    {
        String,
        Int,
        Int32,
        Short,
        Long,
        Byte,
        MoneyCount
    }
}
