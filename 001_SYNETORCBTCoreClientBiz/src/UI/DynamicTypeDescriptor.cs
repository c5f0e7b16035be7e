using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SYNETOR.CBT.Core.ClientBiz.UI
{
    /// <summary>
    /// 可增删属性的类型描述，供属性表格显示对象信息（PaperInfoForm）。
    /// </summary>
    public class DynamicTypeDescriptor : CustomTypeDescriptor
    {
        /// <summary>
        /// Names removed here stay removed across later FromComponent rebuilds, which would
        /// otherwise bring them back.
        /// </summary>
        private HashSet<string> _removedProperties = new HashSet<string>();

        /// <summary>
        /// 显示的属性列表，可直接增删
        /// </summary>
        public List<PropertyDescriptor> Properties { get; private set; }

        public DynamicTypeDescriptor(Type type)
        {
            // These are the type's own descriptors, not wrapped; FromComponent replaces them with
            // wrappers bound to one object.
            Properties = TypeDescriptor.GetProperties(type).Cast<PropertyDescriptor>().ToList();
        }

        /// <summary>
        /// 移除属性；之后的FromComponent也不再读取该属性
        /// </summary>
        public void RemoveProperty(string name)
        {
            _removedProperties.Add(name);
            Properties.RemoveAll(x => x.Name == name);
        }

        /// <summary>
        /// 以对象的属性重建属性列表，category不为空时作为所有属性的分类，exclude返回true的属性不显示
        /// </summary>
        public DynamicTypeDescriptor FromComponent(object component, string category, Func<string, bool> exclude = null)
        {
            // Replaces the whole list: properties added earlier with AddProperty are dropped, so
            // add fixed properties after calling this.
            Properties = TypeDescriptor.GetProperties(component.GetType()).Cast<PropertyDescriptor>()
                .Where(x => !_removedProperties.Contains(x.Name) && (exclude == null || !exclude(x.Name)))
                .Select(x => (PropertyDescriptor)new DynamicPropertyDescriptor(x, component, category ?? x.Category))
                .ToList();
            return this;
        }

        /// <summary>
        /// 创建一个固定值的属性
        /// </summary>
        public PropertyDescriptor CreateProperty(Type type, TypeConverter converter, string name, object value, string displayName, string description, string category)
        {
            // The property is returned, not added to Properties; it is always read-only and
            // carries no attributes.
            return new DynamicPropertyDescriptor(type, converter, name, value, displayName, description, category, true, null);
        }

        /// <summary>
        /// 添加一个固定值的属性，browsable为false时不添加
        /// </summary>
        public void AddProperty(Type type, TypeConverter converter, string name, object value, string displayName, string description, string category, bool readOnly, Attribute[] attributes, bool browsable)
        {
            if (browsable)
                Properties.Add(new DynamicPropertyDescriptor(type, converter, name, value, displayName, description, category, readOnly, attributes));
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return new PropertyDescriptorCollection(Properties.ToArray());
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored, so every descriptor in Properties is shown whatever
            // its Browsable attribute; AddProperty's browsable flag is the way to hide one.
            return GetProperties();
        }

        /// <summary>
        /// 属性值都由属性自己取得，表格只需持有本描述
        /// </summary>
        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        /// <summary>
        /// 对象属性（读FromComponent给出的对象的原属性，不论传入的component）或固定值属性
        /// </summary>
        private class DynamicPropertyDescriptor : PropertyDescriptor
        {
            private PropertyDescriptor _inner;
            private object _component;
            private Type _type;
            private TypeConverter _converter;
            private object _value;
            private string _displayName, _description, _category;
            private bool _readOnly;

            public DynamicPropertyDescriptor(PropertyDescriptor inner, object component, string category) : base(inner)
            {
                _inner = inner;
                _component = component;
                _type = inner.PropertyType;
                _converter = inner.Converter;
                _displayName = inner.DisplayName;
                _description = inner.Description;
                _category = category;
                // Wrapped object properties are always read-only, whatever the inner descriptor
                // allows.
                _readOnly = true;
            }

            public DynamicPropertyDescriptor(Type type, TypeConverter converter, string name, object value, string displayName, string description, string category, bool readOnly, Attribute[] attributes)
                : base(name, attributes)
            {
                _type = type;
                _converter = converter;
                _value = value;
                _displayName = displayName;
                _description = description;
                _category = category;
                _readOnly = readOnly;
            }

            public override Type ComponentType { get { return _inner != null ? _inner.ComponentType : typeof(DynamicTypeDescriptor); } }
            public override bool IsReadOnly { get { return _readOnly; } }
            public override Type PropertyType { get { return _type; } }
            public override TypeConverter Converter { get { return _converter ?? base.Converter; } }
            public override string DisplayName { get { return _displayName ?? Name; } }
            public override string Description { get { return _description; } }
            public override string Category { get { return _category; } }
            public override bool CanResetValue(object component) { return false; }
            public override void ResetValue(object component) { }
            /// <summary>
            /// Returning false keeps the property grid from showing any value in bold as changed
            /// from its default.
            /// </summary>
            public override bool ShouldSerializeValue(object component) { return false; }

            public override object GetValue(object component)
            {
                // The component passed by the grid is ignored; wrapped properties always read the
                // object given to FromComponent.
                return _inner != null ? _inner.GetValue(_component) : _value;
            }

            public override void SetValue(object component, object value)
            {
                if (_inner != null)
                    _inner.SetValue(_component, value);
                else
                    _value = value;
                // Raised for both kinds, with the component the caller passed rather than the
                // wrapped object.
                OnValueChanged(component, EventArgs.Empty);
            }
        }
    }
}
