/*
 * A one-way binding converter that shows a linked spatial descriptor's layer name. It shows "None"
 * when the link, its base object or its native pointer is missing, and converting back yields
 * null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace HHTools.Editors
{
	public class SpatialDescriptorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			HHBaseObjectLink baseLink = value as HHBaseObjectLink;

			if (baseLink == null)
				return "None";

			var BaseObject = baseLink.BaseObject;
			if (BaseObject == null || BaseObject.NativeBaseObject == IntPtr.Zero)
				return "None";

			return BaseObject["LayerName"].Value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
