// 客户端接口命名空间：PaperPageWebkit引用它，目前没有成员。
namespace SYNETOR.CBT.Core.ClientBiz.Interface
{
}
