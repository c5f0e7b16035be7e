// Stands in for SYNETOR.CBT.Core.DomainService.ServiceInvoke (calls services resolved from the container).
using System;
using SimpleInjector;
using SimpleInjector.Extensions.ExecutionContextScoping;

namespace SYNETOR.CBT.Core.DomainService
{
    /// <summary>
    /// 在执行上下文作用域内从容器取服务并调用，异常原样抛出
    /// </summary>
    public class ServiceInvoke
    {
        private readonly Container _container;

        public ServiceInvoke(Container container)
        {
            _container = container;
        }

        public void Invoke<T>(Action<T> action) where T : class
        {
            using (_container.BeginExecutionContextScope())
                action(_container.GetInstance<T>());
        }

        public void Invoke<T1, T2>(Action<T1, T2> action) where T1 : class where T2 : class
        {
            using (_container.BeginExecutionContextScope())
                action(_container.GetInstance<T1>(), _container.GetInstance<T2>());
        }
    }
}
