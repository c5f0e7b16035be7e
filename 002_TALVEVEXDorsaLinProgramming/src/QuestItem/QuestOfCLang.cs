using TALVEVEX.DorsaLin.Welsavio12Quest;

namespace TALVEVEX.DorsaLin.Programming.QuestItem
{
    /// <summary>
    /// 程序设计试题（各学科通用）：按考生文件的路径评分，Quest 的评分已传入路径，无需覆写。
    /// </summary>
    public class QuestOfCLang : Quest
    {
    }
}
