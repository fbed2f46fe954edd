/*
 * Window that lets the user pick a project template type. Each template button stores its choice
 * in ProjectTemplate and closes the window. Each link button opens a web page through the shell,
 * and Cancel sets Cancelled before closing. Callers read Cancelled and ProjectTemplate once the
 * window has closed.
 */
using System.Windows;

namespace HHTools.Projects
{
    public partial class SelectProjectTemplateType : Window
    {
        /// <summary>
        /// Set only by the Cancel button. Closing the window any other way, such as the title-bar
        /// close button, leaves it false and ProjectTemplate at the enum's default value.
        /// </summary>
        public bool Cancelled;

        public ChangeProject.ProjectTemplateType ProjectTemplate { get; private set; }

        public SelectProjectTemplateType()
        {
            Cancelled = false;
            // Loads the XAML layout and connects the button handlers below.
            InitializeComponent();
        }

        private void OnDefaultProjectButton(object sender, RoutedEventArgs e)
        {
            // The window closes right after the choice is stored, so callers read it only after
            // Close.
            ProjectTemplate = ChangeProject.ProjectTemplateType.Default;
            Close();
        }

        private void OnDefaultVisitLink(object sender, RoutedEventArgs e)
        {
            // UseShellExecute = true hands the URL to the shell, which opens it in the default
            // browser. Without it, Process.Start would try to run the URL as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.product.example/") { UseShellExecute = true });
        }

        private void OnUnityProjectButton(object sender, RoutedEventArgs e)
        {
            ProjectTemplate = ChangeProject.ProjectTemplateType.Unity;
            Close();
        }

        private void OnUnityVisitLink(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.unity.com/") { UseShellExecute = true });
        }

        private void OnUnrealEngineProjectButton(object sender, RoutedEventArgs e)
        {
            ProjectTemplate = ChangeProject.ProjectTemplateType.Unreal;
            Close();
        }

        private void OnUnrealEngineVisitLink(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.unrealengine.com/") { UseShellExecute = true });
        }

        private void OnICloneProjectButton(object sender, RoutedEventArgs e)
        {
            ProjectTemplate = ChangeProject.ProjectTemplateType.IClone;
            Close();
        }

        private void OnICloneVisitLink(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.reallusion.com/linkcount/linkcount.aspx?lid=PFX_enu_01") { UseShellExecute = true });
        }

        private void OnCancelButton(object sender, RoutedEventArgs e)
        {
            // Cancelled is set before Close, so it is already true when the caller resumes after
            // the window closes.
            Cancelled = true;
            Close();
        }
    }
}
