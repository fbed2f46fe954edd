// Stand-in for the dock library (ZENDARIX-Dock, namespace HHDock), which is outside code that can't
// be had. A DockSite holds DockWindows: one tab group per side (left, right and bottom, each with a
// drag bar to resize it, and the center filling the rest). A group is hidden while it shows no
// window. Windows can float in a window of their own (tab menu "Float"); closing that window docks
// them back.
//
// Layout (get/set) is this XML text:
//   <DockLayout>
//     <Side Name="Left" Size="260" />                     (Left, Right: width; Bottom: height)
//     <Window Name="_ToolLayers" Side="Right" Visibility="Visible" Selected="True" />
//   </DockLayout>
// Side is Left, Right, Bottom or Center; Visibility is Visible or Collapsed. Windows are listed in
// tab order. On load a Window entry names a registered window by its Name; entries naming no
// registered window are skipped, and registered windows that no entry names keep their side and
// visibility.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;

namespace HHDock
{
	public class DockSite : Decorator
	{
		private static readonly string[] s_SideNames = { "Left", "Right", "Bottom", "Center" };
		private const int kCenter = (int)eDockSide.Center;
		private const double kMinSize = 40;

		// Every window docked here, in tab order.
		private readonly List<HHDock.DockWindow> m_Windows = new List<HHDock.DockWindow>();
		// One group and one drag bar per side, indexed by the side's value (no bar for the center).
		private readonly DockWindowGroup[] m_Groups = new DockWindowGroup[4];
		private readonly Thumb[] m_Bars = new Thumb[4];
		private bool m_ReadingLayout;

		public DockSite()
		{
			// Left and right take the full height; the bottom lies between them, under the center.
			DockPanel panel = new DockPanel { LastChildFill = true };
			AddSide(panel, eDockSide.Left, Dock.Left, 260);
			AddSide(panel, eDockSide.Right, Dock.Right, 260);
			AddSide(panel, eDockSide.Bottom, Dock.Bottom, 200);
			m_Groups[kCenter] = new DockWindowGroup { Visibility = Visibility.Collapsed };
			panel.Children.Add(m_Groups[kCenter]);
			Child = panel;
		}

		private void AddSide(DockPanel panel, eDockSide side, Dock dock, double size)
		{
			bool horizontal = dock == Dock.Bottom;
			DockWindowGroup group = new DockWindowGroup { Visibility = Visibility.Collapsed };
			if (horizontal)
				group.Height = size;
			else
				group.Width = size;

			Thumb bar = new Thumb
			{
				Template = MakeBarTemplate(),
				Background = SystemColors.ControlBrush,
				Cursor = horizontal ? Cursors.SizeNS : Cursors.SizeWE,
				Visibility = Visibility.Collapsed,
			};
			if (horizontal)
				bar.Height = 5;
			else
				bar.Width = 5;
			bar.DragDelta += (s, e) =>
			{
				if (dock == Dock.Left)
					group.Width = Math.Max(kMinSize, group.Width + e.HorizontalChange);
				else if (dock == Dock.Right)
					group.Width = Math.Max(kMinSize, group.Width - e.HorizontalChange);
				else
					group.Height = Math.Max(kMinSize, group.Height - e.VerticalChange);
			};

			DockPanel.SetDock(group, dock);
			DockPanel.SetDock(bar, dock);
			panel.Children.Add(group);
			panel.Children.Add(bar);
			m_Groups[(int)side] = group;
			m_Bars[(int)side] = bar;
		}

		private static ControlTemplate MakeBarTemplate()
		{
			FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
			border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
			return new ControlTemplate(typeof(Thumb)) { VisualTree = border };
		}

		//
		// Docking
		//

		/// <summary>
		/// Places the window at the given side of this site (after the windows already there) and
		/// shows it. A window docked again only moves.
		/// </summary>
		public void DockWindow(HHDock.DockWindow window, eDockSide side)
		{
			if (!m_Windows.Contains(window))
				m_Windows.Add(window);
			window.Site = this;
			window.Side = side;
			window.Floating = false;

			if (window.Visible)
				Place(window);
			else
				window.Visible = true; // places it through the property's change
		}

		internal void SetFloating(HHDock.DockWindow w, bool floating)
		{
			w.Floating = floating;
			Place(w);
		}

		/// <summary>Puts the window where its side, Floating and Visible say.</summary>
		internal void Place(HHDock.DockWindow w)
		{
			if (m_ReadingLayout)
				return;
			Detach(w);
			if (w.Visible)
				Attach(w);
			UpdateSides();
		}

		private void Detach(HHDock.DockWindow w)
		{
			DockWindowGroup group = w.Parent as DockWindowGroup;
			if (group == null)
				return;
			group.Items.Remove(w);
			if (group.Host != null)
			{
				Window host = group.Host;
				group.Host = null;
				host.Close();
			}
		}

		private void Attach(HHDock.DockWindow w)
		{
			if (w.Floating)
			{
				Float(w);
				return;
			}

			// Keep the tabs of a side in the site's order.
			DockWindowGroup group = m_Groups[(int)w.Side];
			int index = 0;
			foreach (HHDock.DockWindow other in m_Windows)
			{
				if (other == w)
					break;
				if (other.Parent == group)
					index++;
			}
			group.Items.Insert(index, w);
			if (group.SelectedItem == null || w.IsSelected)
				group.SelectedItem = w;
		}

		private void Float(HHDock.DockWindow w)
		{
			DockWindowGroup group = new DockWindowGroup { IsFloating = true };
			Window host = new Window
			{
				Content = group,
				Width = Math.Max(300, w.ActualWidth),
				Height = Math.Max(200, w.ActualHeight + 40),
				ShowInTaskbar = false,
			};
			host.SetBinding(Window.TitleProperty, new Binding("Header") { Source = w, TargetNullValue = w.FallbackTitle });
			Window owner = Window.GetWindow(this);
			if (owner != null && owner.IsVisible)
			{
				host.Owner = owner;
				host.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}

			group.Host = host;
			group.Items.Add(w);
			group.SelectedItem = w;

			// Closing the window by hand docks the window back at its side.
			host.Closed += (s, e) =>
			{
				group.Host = null;
				if (w.Parent == group)
				{
					group.Items.Remove(w);
					w.Floating = false;
					Place(w);
				}
			};
			host.Show();
		}

		private void UpdateSides()
		{
			for (int i = 0; i < m_Groups.Length; i++)
			{
				Visibility v = m_Groups[i].Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
				m_Groups[i].Visibility = v;
				if (m_Bars[i] != null)
					m_Bars[i].Visibility = v;
			}
		}

		//
		// Layout
		//

		/// <summary>Which windows are at which side and shown, and the sides' sizes (format above).</summary>
		public string Layout
		{
			get
			{
				XElement root = new XElement("DockLayout");
				for (int i = 0; i < kCenter; i++)
				{
					DockWindowGroup group = m_Groups[i];
					double size = i == (int)eDockSide.Bottom ? group.Height : group.Width;
					root.Add(new XElement("Side",
						new XAttribute("Name", s_SideNames[i]),
						new XAttribute("Size", size.ToString(CultureInfo.InvariantCulture))));
				}
				foreach (HHDock.DockWindow w in m_Windows)
				{
					root.Add(new XElement("Window",
						new XAttribute("Name", w.Name),
						new XAttribute("Side", s_SideNames[(int)w.Side]),
						new XAttribute("Visibility", w.Visible ? "Visible" : "Collapsed"),
						new XAttribute("Selected", w.IsSelected ? "True" : "False")));
				}
				return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine + root.ToString();
			}
			set
			{
				XElement root = XDocument.Parse(value).Root;

				foreach (XElement e in root.Elements("Side"))
				{
					eDockSide side = ReadSide((string)e.Attribute("Name"));
					double size = double.Parse((string)e.Attribute("Size"), CultureInfo.InvariantCulture);
					if (side == eDockSide.Bottom)
						m_Groups[(int)side].Height = size;
					else
						m_Groups[(int)side].Width = size;
				}

				List<HHDock.DockWindow> rest = new List<HHDock.DockWindow>(m_Windows);
				List<HHDock.DockWindow> order = new List<HHDock.DockWindow>();
				List<HHDock.DockWindow> selected = new List<HHDock.DockWindow>();
				m_ReadingLayout = true;
				try
				{
					foreach (XElement e in root.Elements("Window"))
					{
						string name = (string)e.Attribute("Name");
						HHDock.DockWindow w = rest.Find(x => x.Name == name);
						if (w == null)
							continue;
						rest.Remove(w);
						order.Add(w);

						w.Side = ReadSide((string)e.Attribute("Side"));
						w.Floating = false;
						w.Visible = (string)e.Attribute("Visibility") == "Visible";
						if ((string)e.Attribute("Selected") == "True")
							selected.Add(w);
					}
				}
				finally
				{
					m_ReadingLayout = false;
				}

				// Place everything again in the new order: first the named windows, then the others.
				order.AddRange(rest);
				foreach (HHDock.DockWindow w in m_Windows)
					Detach(w);
				m_Windows.Clear();
				m_Windows.AddRange(order);
				foreach (HHDock.DockWindow w in m_Windows)
				{
					if (w.Visible)
						Attach(w);
				}
				foreach (HHDock.DockWindow w in selected)
				{
					DockWindowGroup group = w.Parent as DockWindowGroup;
					if (group != null)
						group.SelectedItem = w;
				}
				UpdateSides();
			}
		}

		private static eDockSide ReadSide(string text)
		{
			return (eDockSide)Enum.Parse(typeof(eDockSide), text);
		}
	}
}
