// Stands in for SYNETOR.Infrastructure.TSF.TSFWrapper (Windows language bar); plain stand-in: there is no language bar here.
namespace SYNETOR.Infrastructure.TSF
{
    /// <summary>
    /// 语言栏：这里没有语言栏，无事可做
    /// </summary>
    public static class TSFWrapper
    {
        public static void HideLangBar()
        {
        }
    }
}
