/*
 * Chooses an item template by state: the current action first, then applied actions, otherwise the
 * plain template. It returns null if the container is not a FrameworkElement or the item is not an
 * ActionDesc.
 */
using System.Windows;
using System.Windows.Controls;


namespace HHActions
{
	public class ActionItemTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			var element = container as FrameworkElement;
			if (element != null && item != null && item is ActionDesc)
			{
				var vm = item as ActionDesc;
				if (vm.IsCurrentAction)
				{
					return element.FindResource("CurrentActionItemTemplate") as DataTemplate;
				}
				else if (vm.IsActionApplied)
				{
					return element.FindResource("AppliedActionItemTemplate") as DataTemplate;
				}
				return element.FindResource("ActionItemTemplate") as DataTemplate;
			}
			return null;
		}
	}
}
