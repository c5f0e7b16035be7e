// Stand-in for the marking operator of SYNETOR.QB.FileOperationItem.Mark (the type of WordSimpleScoringRule.SrOperator).
namespace SYNETOR.QB.FileOperationItem.Mark
{
    /// <summary>
    /// 考生作答与标准答案的比较方式。
    /// </summary>
    public enum MarkOperator
    {
        /// <summary>等于任一标准答案</summary>
        Equal = 0,
        /// <summary>不等于任何标准答案</summary>
        NotEqual = 1,
        /// <summary>包含任一标准答案</summary>
        Contain = 2
    }
}
