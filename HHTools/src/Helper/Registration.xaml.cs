using System.Windows;
using HHTools.WebStats;

namespace HHTools.Helper
{
    /// <summary>
    /// Collects the user's name and project data folder. OK asks the registration server for the
    /// user's ID (a failure is logged, the ID stays empty); Cancel or closing leaves Infos null.
    /// </summary>
    public partial class Registration : Window
    {
        public RegistrationInfos Infos { get; private set; }

        public Registration(bool required)
            : this(new RegistrationInfos(), required)
        {
        }

        /// <summary>
        /// Edits a copy of infos; required tells the user that the editor cannot start without it.
        /// </summary>
        public Registration(RegistrationInfos infos, bool required)
        {
            Infos = new RegistrationInfos { LastName = infos.LastName, ID = infos.ID, ProjectDataFolder = infos.ProjectDataFolder, Version = infos.Version };
            InitializeComponent();
            if (required)
                Title = "Registration (required to start the editor)";
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _LastName.Text = Infos.LastName;
            _DataFolder.Text = Infos.ProjectDataFolder;
        }

        private void OnBrowse(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.SelectedPath = _DataFolder.Text;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                _DataFolder.Text = dlg.SelectedPath;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_LastName.Text) || string.IsNullOrWhiteSpace(_DataFolder.Text))
            {
                MessageBox.Show("Please enter your name and a project data folder.", "Registration", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Infos.LastName = _LastName.Text.Trim();
            Infos.ProjectDataFolder = _DataFolder.Text.Trim();
            if (string.IsNullOrEmpty(Infos.ID))
                Infos.ID = new EditorWebStats().BuildHttpRegistrationRequest(Infos, Editor.IsDeveloperVersion);
            DialogResult = true;
        }

        protected override void OnClosed(System.EventArgs e)
        {
            if (DialogResult != true)
                Infos = null;
            base.OnClosed(e);
        }
    }
}
