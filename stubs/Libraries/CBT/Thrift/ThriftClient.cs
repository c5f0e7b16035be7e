// Stands in for SYNETOR.CBT.Core.Thrift.Service.Client.ThriftClient (exam server client); the services are reached over .NET Remoting TCP.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;

namespace SYNETOR.CBT.Core.Thrift.Service.Client
{
    /// <summary>
    /// 考试服务器客户端：服务对象发布在 tcp://host:port/接口名
    /// </summary>
    public static class ThriftClient
    {
        private static readonly object _sync = new object();
        private static bool _channelRegistered;

        /// <summary>
        /// 连接服务器端口，5秒内连不上时抛出异常
        /// </summary>
        public static void CheckServer(string host, int port)
        {
            CheckTcp(host, port, "考试服务器");
        }

        internal static void CheckTcp(string host, int port, string what)
        {
            using (var client = new TcpClient())
            {
                try
                {
                    if (client.ConnectAsync(host, port).Wait(5000))
                        return;
                }
                catch (AggregateException e)
                {
                    throw new Exception(string.Format("无法连接{0}{1}:{2}，{3}", what, host, port, e.GetBaseException().Message), e.GetBaseException());
                }
                throw new Exception(string.Format("连接{0}{1}:{2}超时", what, host, port));
            }
        }

        /// <summary>
        /// 服务T的远程代理（tcp://host:port/T的类型名）
        /// </summary>
        public static T GetService<T>(string host, int port) where T : class
        {
            lock (_sync)
            {
                if (!_channelRegistered)
                {
                    var props = new Hashtable { { "name", "SYNETOR.ThriftClient" } };
                    ChannelServices.RegisterChannel(new TcpClientChannel(props, new BinaryClientFormatterSinkProvider()), false);
                    _channelRegistered = true;
                }
            }
            object remote = Activator.GetObject(typeof(T), string.Format("tcp://{0}:{1}/{2}", host, port, typeof(T).Name));
            return (T)new ServiceProxy(typeof(T), remote).GetTransparentProxy();
        }

        /// <summary>
        /// 转发调用：不可序列化的序列参数（如LINQ结果）先转为List，调用方的逻辑调用上下文不随调用发出
        /// </summary>
        private class ServiceProxy : RealProxy
        {
            private readonly object _remote;

            public ServiceProxy(Type type, object remote) : base(type)
            {
                _remote = remote;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object[] args = call.Args.Select(ToSerializable).ToArray();
                Task<object> task;
                // The caller's logical call context (e.g. the container's execution context scope) stays here.
                using (ExecutionContext.SuppressFlow())
                    task = Task.Run(() => ((MethodInfo)call.MethodBase).Invoke(_remote, args));
                try
                {
                    return new ReturnMessage(task.Result, args, args.Length, call.LogicalCallContext, call);
                }
                catch (AggregateException e)
                {
                    var error = e.InnerException is TargetInvocationException ? e.InnerException.InnerException : e.InnerException;
                    return new ReturnMessage(error, call);
                }
            }

            private static object ToSerializable(object arg)
            {
                if (arg == null || arg is string || !(arg is IEnumerable) || arg.GetType().IsSerializable)
                    return arg;
                var itemType = arg.GetType().GetInterfaces().Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    .Select(x => x.GetGenericArguments()[0]).FirstOrDefault() ?? typeof(object);
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                foreach (var item in (IEnumerable)arg)
                    list.Add(item);
                return list;
            }
        }
    }
}
