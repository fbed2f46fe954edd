/*
 * A virtual child of the nodal editor that holds an unknown block's bounds. It creates the visible
 * UnknownBlock only on request. Once the block exists, its rendered size replaces the stored width
 * and height. Each move or resize raises BoundsChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HHTools.Editors
{
	public class VirtualUnknownBlock : FrameworkElement, INodalEditorVirtualChild, IDisposable
	{
		public Rect m_Rect;
		public UnknownBlock m_Block;

		public NodalEditor m_Editor { get; set; }
		public string m_Name { get; set; }
		public string m_Type { get; set; }

		public VirtualUnknownBlock(string name, string type, Point position, NodalEditor editor)
		{
			// The size of 100 by 200 is only a placeholder until the created block reports its
			// rendered size.
			m_Rect = new Rect(position, new Size(100, 200));
			m_Name = name;
			m_Type = type;
			m_Editor = editor;
		}

		#region INodalEditorVirtualChild

		public Rect Bounds
		{
			get { return m_Rect; }
		}

		public void Move(Point at)
		{
			m_Rect.X = at.X;
			m_Rect.Y = at.Y;
			OnBoundsChanged(EventArgs.Empty);
		}

		public event EventHandler BoundsChanged;
		private void OnBoundsChanged(EventArgs e)
		{
			if (BoundsChanged != null)
				BoundsChanged(this, e);
		}

		public UIElement Visual
		{
			get { return m_Block; }
		}

		/// <summary>
		/// Creates the block lazily and returns the same instance on later calls until
		/// DisposeVisual clears it.
		/// </summary>
		public UIElement CreateVisual()
		{
			if (m_Block == null)
			{
				m_Block = new UnknownBlock(m_Name, m_Type, m_Editor);
				m_Block.SizeChanged += OnBlockSizeChange;
			}

			return m_Block;
		}

		/// <summary>
		/// Unsubscribes before dropping the reference, so a discarded block can no longer rewrite
		/// these bounds.
		/// </summary>
		public void DisposeVisual()
		{
			if (m_Block != null)
				m_Block.SizeChanged -= OnBlockSizeChange;

			m_Block = null;
		}

		/// <summary>
		/// Copies the block's rendered size into the bounds and forwards the event to BoundsChanged
		/// listeners.
		/// </summary>
		void OnBlockSizeChange(object sender, EventArgs e)
		{
			m_Rect.Width = m_Block.RenderSize.Width;
			m_Rect.Height = m_Block.RenderSize.Height;
			OnBoundsChanged(e);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#region Dispose Pattern

		private bool m_BlockDisposed = false;

		/// <summary>
		/// The flag makes repeated Dispose calls do nothing, and the visual is released only on the
		/// explicit dispose path.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_BlockDisposed)
			{
				if (disposing)
				{
					DisposeVisual();
				}
				m_BlockDisposed = true;
			}
		}

		#endregion

		#endregion
	}
}
