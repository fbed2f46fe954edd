/*
 * Builds a panel that places an ActionHistory view for the given manager inside its container
 * element.
 */
using System.Windows;
using HHActions;

namespace HHActions
{
    /// <summary>
    /// Interaction logic for ActionHistoryPanel.xaml
    /// </summary>
    public partial class ActionHistoryPanel
    {
        public ActionHistoryPanel()
        {
        }

        public ActionHistoryPanel(HHActions.ActionManager manager)
        {
            // Must run first, because it loads the markup that assigns _Container; before that,
            // the field is null.
            InitializeComponent();
            _Container.Children.Add(new ActionHistory(manager));
        }
    }
}
