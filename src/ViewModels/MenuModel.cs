using System;

namespace EVMETOR.Food.Tools.ViewModels
{
    /// <summary>
    /// 菜单模型
    /// </summary>
    [Serializable]
    public class MenuModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public virtual int Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public virtual string Name { get; set; }
        /// <summary>
        /// URL
        /// </summary>
        public virtual string Url { get; set; }
        /// <summary>
        /// 父菜单ID
        /// </summary>
        public virtual int ParentId { get; set; }
        /// <summary>
        /// 菜单图标样式
        /// </summary>
        public virtual string IconCls { get; set; }
        /// <summary>
        /// 类型,菜单
        /// </summary>
        public virtual int Type { get; set; }
        /// <summary>
        /// 排序ID
        /// </summary>
        public virtual decimal Order { get; set; }
    }
}
