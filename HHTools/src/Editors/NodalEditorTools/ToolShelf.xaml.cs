/*
 * Loads a XAML description of tool categories from the application directory into a
 * CategoryCollection. It maps object handler names to the block style of the category that lists
 * them. The shared instance loads the list in its constructor before the XAML component is
 * initialized, and RefreshList can reload it later. Lookups scan categories in order and return
 * the first match.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.IO;
using System.IO.Packaging;
using System.ComponentModel;

namespace HHTools.Editors.NodalEditorTools
{
	public class ObjectHandler
	{
		public string HandlerName { get; set;}
	}

	public class Category
	{
		public Category()
		{
			AssociatedHandlers = new List<ObjectHandler>();
		}
		public string CategoryName { get; set; }
		public string BlockStyle { get; set; }
		public List<ObjectHandler> AssociatedHandlers { get; set; }
	}

	public class CategoryCollection
	{
		public CategoryCollection()
		{
			Categories = new List<Category>();
		}

		public List<Category> Categories { get; set; }
	}

	/// <summary>
	/// Interaction logic for ToolShelf.xaml
	/// </summary>
	public partial class ToolShelf : HHDock.DockWindow
	{
		public CategoryCollection	m_CategoryList { get; set; }

		private static ToolShelf			_uniqueInstance = new ToolShelf();

		static public ToolShelf Instance {
			get { return _uniqueInstance; }
		}

		public ToolShelf()
		{
			RefreshList();

			DataContext = this;
			this.InitializeComponent();
		}

		public void RefreshList()
		{
			string locDir = HHTools.Utils.AppSettings.ApplicationDirectory;
			ParserContext toolShelfParserContext;
			string path;

			toolShelfParserContext = new ParserContext();
			// The base URI lets relative references inside the loaded XAML resolve against the
			// application directory.
			toolShelfParserContext.BaseUri = PackUriHelper.Create(new Uri(locDir));
			path = System.IO.Path.Combine(locDir, @"Editor\WPF\ToolShelft.xaml");
			// On any read or cast failure, m_CategoryList keeps its previous value, which is null
			// before a first successful load.
			try { 
			using (StreamReader fss = new StreamReader(path))
				m_CategoryList	=	(CategoryCollection)XamlReader.Load(fss.BaseStream, toolShelfParserContext);
			}
			catch(Exception ex) { }
		}

		public string FindResourceStyleFromHanlder(string handlerName)
		{
			// With no list loaded, every handler gets the default style name.
			if (m_CategoryList == null)
				return "DefaulStyle";
			for (int i = 0; i < m_CategoryList.Categories.Count; ++i)
			{
				for (int j = 0; j < m_CategoryList.Categories[i].AssociatedHandlers.Count; ++j)
				{
					if (m_CategoryList.Categories[i].AssociatedHandlers[j].HandlerName == handlerName)
						return m_CategoryList.Categories[i].BlockStyle;
				}
			}
			return "DefaulStyle";
		}
	}
}
