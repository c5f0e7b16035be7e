// Stands in for SYNETOR.CBT.Core.DomainModel.Enum.TestModeEnum (invigilation mode); the callers name no member, so the plainest two.
namespace SYNETOR.CBT.Core.DomainModel.Enum
{
    /// <summary>
    /// 监考模式
    /// </summary>
    public enum TestModeEnum
    {
        Invigilated = 0,
        Unattended = 1
    }
}
