namespace TALVEVEX.DorsaLin.Programming.FindParse
{
    /// <summary>
    /// Java获取考生作答：与C相同的格式化（字符串保护已由HandleFormat完成）。
    /// </summary>
    public class ProgTextFindParamOfJava : ProgTextFindParamOfC
    {
    }
}
