using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace AtlasBuilder
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // Une référence aux infos du projet actif
        private ProjectInfos _Informations;
        // Une référence sur la classe des paramètres
        private SoftwareSettings _Settings;

        // Toutes les commandes du menu principal
        public static RoutedCommand UndoCommand = new RoutedCommand();
        public static RoutedCommand RedoCommand = new RoutedCommand();
        public static RoutedCommand ResetViewCommand = new RoutedCommand();
        public static RoutedCommand SaveProjectCommand = new RoutedCommand();

        /// <summary>
        /// The commands are static, so every window shares them, and each new window adds its
        /// gestures to the same shared collections again.
        /// </summary>
        public MainWindow()
        {
            // Les raccourcis clavier que j'ai assigné aux commandes
            UndoCommand.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Control));
            // Ctrl+Z undoes and Ctrl+Y redoes. A gesture only takes effect where a command binding
            // handles that command.
            RedoCommand.InputGestures.Add(new KeyGesture(Key.Y, ModifierKeys.Control));
            ResetViewCommand.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control));
            SaveProjectCommand.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));

            // Récupération des infos sur le projet actif
            _Informations = ProjectInfos.Instance;
            // Both are shared single instances, so this window reads the same project and settings
            // as the rest of the tool.
            _Settings = SoftwareSettings.Instance;

            InitializeComponent();
        }
    }
}
