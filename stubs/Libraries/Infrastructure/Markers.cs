// Stands in for namespaces of the infrastructure library that part 001 imports but takes no type from; one marker type each.
namespace SYNETOR.Infrastructure.Common
{
    /// <summary>命名空间标记</summary>
    public static class CommonNamespace { }
}

namespace SYNETOR.Infrastructure.Util
{
    /// <summary>命名空间标记</summary>
    public static class UtilNamespace { }
}

namespace SYNETOR.Infrastructure.Json
{
    /// <summary>命名空间标记</summary>
    public static class JsonNamespace { }
}

namespace SYNETOR.Infrastructure.DynamicArguments
{
    /// <summary>命名空间标记</summary>
    public static class DynamicArgumentsNamespace { }
}
