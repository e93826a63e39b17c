// Stand-in for the vendor's Obnevio.Base.ComponentModel library: property ordering for property grids
// (SortableAttribute, SortableTypeConverter) and the attribute naming a type's inline edit control.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Obnevio.Base.ComponentModel
{
    /// <summary>
    /// The position of a property when SortableTypeConverter lists them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public sealed class SortableAttribute : Attribute
    {
        private readonly int order;

        public SortableAttribute(int order)
        {
            this.order = order;
        }

        public int Order
        {
            get { return this.order; }
        }
    }

    /// <summary>
    /// Lists an object's properties in the order of their SortableAttribute; properties without
    /// one come last, in their own order.
    /// </summary>
    public class SortableTypeConverter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(value, attributes);
            List<KeyValuePair<int, PropertyDescriptor>> ordered = new List<KeyValuePair<int, PropertyDescriptor>>();
            foreach (PropertyDescriptor property in properties)
            {
                SortableAttribute sortable = (SortableAttribute)property.Attributes[typeof(SortableAttribute)];
                ordered.Add(new KeyValuePair<int, PropertyDescriptor>(sortable == null ? Int32.MaxValue : sortable.Order, property));
            }
            PropertyDescriptor[] result = new PropertyDescriptor[ordered.Count];
            int index = 0;
            // OrderBy is stable, so equal orders keep the reflection order.
            foreach (KeyValuePair<int, PropertyDescriptor> item in ordered.OrderBy(pair => pair.Key))
                result[index++] = item.Value;
            return new PropertyDescriptorCollection(result, true);
        }
    }

    /// <summary>
    /// Names the control that a property grid hosts to edit values of the marked type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
    public sealed class EditControlAttribute : Attribute
    {
        /// <param name="dropDown">True to show the control in a drop-down, false to host it in place.</param>
        public EditControlAttribute(Type editControlType, bool dropDown)
        {
        }
    }
}
