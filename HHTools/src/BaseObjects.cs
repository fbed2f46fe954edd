/*
 * Holds min/max value pairs, either as plain public fields or as read-only WPF dependency
 * properties that are set once in the constructor, and lists of object links written as
 * ';'-separated strings. HHBaseObjectArrayLink parses such a string into links and joins them back
 * through ToString or ShortPath, skipping empty entries. HHBaseObjectOutLink wraps an optional
 * link list and prints "" when it has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HHTools
{
	public class HHMinMax<_Type>
	{
		public _Type Min;
		public _Type Max;
		public HHMinMax(_Type min, _Type max)
		{
			Min = min;
			Max = max;
		}
	}

	/// <summary>
	/// Read-only dependency-property pair; the values can only be set through the constructor.
	/// </summary>
	public class HHAttrMinMax<_Type> : System.Windows.DependencyObject
	{
		/// <summary>
		/// The key stays protected so only this class and its subclasses can write Min; outside
		/// code gets only MinProperty, and WPF rejects SetValue on a read-only property.
		/// </summary>
		protected static System.Windows.DependencyPropertyKey MinPropertyKey = System.Windows.DependencyProperty.RegisterReadOnly("Min", typeof(_Type), typeof(HHMinMax<_Type>), new System.Windows.PropertyMetadata(default(_Type)));
		public static System.Windows.DependencyProperty MinProperty = MinPropertyKey.DependencyProperty;

		protected static System.Windows.DependencyPropertyKey MaxPropertyKey = System.Windows.DependencyProperty.RegisterReadOnly("Max", typeof(_Type), typeof(HHMinMax<_Type>), new System.Windows.PropertyMetadata(default(_Type)));
		public static System.Windows.DependencyProperty MaxProperty = MaxPropertyKey.DependencyProperty;

		public HHAttrMinMax(_Type min, _Type max)
		{
			SetValue(MinPropertyKey, min);
			SetValue(MaxPropertyKey, max);
		}
		/// <summary>
		/// Builds a new two-element array on every read, so changing the array does not alter Min
		/// or Max.
		/// </summary>
		public _Type[] MinMax { get { return new _Type[] { Min, Max }; } }
		public _Type Min { get { return (_Type)GetValue(MinProperty); } }
		public _Type Max { get { return (_Type)GetValue(MaxProperty); } }
	}

	public class HHBaseObjectOutLink
	{
		public HHBaseObjectOutLink() { }
		public HHBaseObjectOutLink(String str)
		{
			LinkedLinks = new HHBaseObjectArrayLink(str);
		}
		/// <summary>
		/// The copy gets its own list but shares the link objects; a null list stays null.
		/// </summary>
		public HHBaseObjectOutLink(HHBaseObjectOutLink other)
		{
			if (other.LinkedLinks != null)
				LinkedLinks = new HHBaseObjectArrayLink(other.LinkedLinks);
		}
		public HHBaseObjectArrayLink LinkedLinks { get; set; }

		public override System.String ToString()
		{
			if (LinkedLinks == null)
				return "";
			return LinkedLinks.ToString();
		}
	}

	public class HHBaseObjectArrayLink : List<HHBaseObjectLink>
	{
		/// <summary>
		/// A shallow copy: the link objects themselves are shared with the source list.
		/// </summary>
		public HHBaseObjectArrayLink(HHBaseObjectArrayLink other)
		{
			Clear();
			AddRange(other);
		}
		/// <summary>
		/// Each ';'-separated token becomes one link, including empty tokens.
		/// </summary>
		public HHBaseObjectArrayLink(String str)
		{
			// For example, "a;;b" gives three links, and the middle one is built from "".
			String[] tokens = str.Split(';');
			foreach (String it in tokens)
				Add(new HHBaseObjectLink(it));
		}
		public HHBaseObjectArrayLink() { }

		public void OrderByFieldName()
		{
			// Throws if any link's object lacks a "FieldName" entry.
			List<HHBaseObjectLink> fieldNameSorted = this.OrderBy(f => { return f.BaseObject["FieldName"].Value; }).ToList<HHBaseObjectLink>();
			// This is safe only because ToList has already built the sorted copy; a lazy OrderBy
			// would be enumerated after the list was cleared.
			Clear();
			AddRange(fieldNameSorted);
		}

		public String ShortPath(String filePath)
		{
			String linkStr = "";
			bool first = true;
			foreach (var it in this)
			{
				// For example, links whose short forms are "x", "" and "y" give "x;y".
				String tmp = it.ShortPath(filePath);
				// Empty entries are skipped so no doubled or leading ';' appears.
				if (tmp == "")
					continue;
				if (first)
					first = false;
				else
					linkStr += ';';
				linkStr += tmp;
			}
			return linkStr;
		}
		public override System.String ToString()
		{
			String linkStr = "";
			bool first = true;
			foreach (var it in this)
			{
				// Uses the same joining rule as ShortPath, but over each link's ToString.
				String tmp = it.ToString();
				if (tmp == "")
					continue;
				if (first)
					first = false;
				else
					linkStr += ';';
				linkStr += tmp;
			}
			return linkStr;
		}
	}
}
