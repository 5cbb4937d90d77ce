/*
 * Wraps a non-null member with a checked flag and describes itself to TypeDescriptor as a custom
 * type. Data binding then sees one property for IsChecked, one for each selection column of the
 * member's dimension, and a member type column. Every ICustomTypeDescriptor member except
 * GetProperties() and GetPropertyOwner falls back to the default reflection-based descriptor.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Helpers.UI;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Members
{
	[DebuggerDisplay("{Member.UniqueName} - IsChecked: {IsChecked}")]
	public class MemberViewModel : QuasaRiaViewModel, ICustomTypeDescriptor
	{
		protected bool isChecked;

		public Member Member { get; private set; }

		public int GroupCount { get; set; }

		public virtual bool IsChecked
		{
			get { return isChecked; }
			set
			{
				if (isChecked != value)
				{
					isChecked = value;
					RaisePropertyChanged(() => IsChecked);
				}
			}
		}

		public MemberViewModel(Member member)
		{
			Contract.RequiresNotNull(member, nameof(member));

			Member = member;
		}

		public AttributeCollection GetAttributes()
		{
			// Passing true for noCustomTypeDesc makes TypeDescriptor skip this
			// ICustomTypeDescriptor, so the default lookups do not call back into this class.
			return TypeDescriptor.GetAttributes(this, true);
		}

		public string GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		public string GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		public EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		public PropertyDescriptor GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty(this, true);
		}

		public object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		public EventDescriptorCollection GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		public EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

		public PropertyDescriptorCollection GetProperties()
		{
			// New descriptors are built on every call, and each computes its value at once. For
			// example, columns Code and Name with a caption override give IsChecked, Code, Name,
			// Caption, Member Type.
			List<PropertyDescriptor> props = new List<PropertyDescriptor>();

			// With no selection columns the collection is empty, so no member columns are exposed.
			if (Member?.Dimension?.SelectionColumns != null)
			{
				props.Add(new MemberPropertyDescriptor(this, nameof(IsChecked)));

				var selectionColumns = new UniqueList<string>(Member.Dimension.SelectionColumns);
				if (Member.HasCaptionOverride)
				{
					selectionColumns.Add("Caption");
				}

				foreach (var selectionColumn in selectionColumns)
				{
					props.Add(new MemberPropertyDescriptor(this, selectionColumn));
				}

				props.Add(new MemberPropertyDescriptor(this, "Member Type"));
			}

			return new PropertyDescriptorCollection(props.ToArray());
		}

		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			// Goes to the default descriptor, so this overload returns the class's declared
			// properties, not the column properties built above.
			return TypeDescriptor.GetProperties(this, attributes, true);
		}

		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}
	}
}
