using SYNETOR.QB.DomainModel.Entity;
using SYNETOR.QB.FileOperationItem.Mark.Interface;
using System;

namespace SYNETOR.CBT.Core.ClientBiz.TestingPaper
{
    /// <summary>
    /// SYNETOR.QB.DomainModel.Entity.ItemResource的Client版本
    /// </summary>
    public class Resource
    {
        /// <summary>
        /// Every property reads through to the wrapped ItemResource on each access, so later
        /// changes to it show here.
        /// </summary>
        private ItemResource _resource;
        public ItemResource Internal { get { return _resource; } }

        public Resource(ItemResource resource)
        {
            _resource = resource;
        }

        public string Sid { get { return _resource.Sid; } }
        /// <summary>
        /// 所属交互、子题或判卷标准的Sid
        /// </summary>
        public string TargetSid { get { return _resource.TargetSid; } }
        public ResourceType ResourceType { get { return _resource.ResourceType; } }

        /// <summary>
        /// 释放素材包到path。entryFilter和progress：调用方都传null，题库的释放也不接受它们，因此不使用。
        /// </summary>
        public void ExtractToPath(string path, MaterialExtractOption option, Func<string, bool> entryFilter, IProgress<string> progress)
        {
            _resource.ExtractToPath(path, option);
        }
    }
}
