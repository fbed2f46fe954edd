/*
 * Expanded panel of a ColorEditor with hue, intensity and saturation controls, plus an alpha
 * control for colours with more than three components, each bound to the parent editor's colour
 * picker. Both constructors perform the same setup with the parent editor as data context: show or
 * hide alpha, seed the controls from the picker's current values, then create the bindings. The
 * read-only properties at the end hand out the XAML-named controls.
 */
using System.Windows;
using System.Windows.Controls;

namespace HHTools
{
    using HHTools.Editors;
    using HHTools.Utils;
    using HHActions;

    /// <summary>
    /// Interaction logic for ColorEditorExtended.xaml
    /// </summary>
    public partial class ColorEditorExtended : DockPanel
    {
        #region Properties

        /// <summary>
        /// The editor whose picker all the controls are bound to; it is set before
        /// InitializeComponent.
        /// </summary>
        public ColorEditor ParentColorEditor
        {
            get;
            set;
        }
        #endregion
        #region Construction
        
        public ColorEditorExtended(ColorEditor ParentEditor)
        {
            this.DataContext = ParentEditor;
            this.ParentColorEditor = ParentEditor;
            InitializeComponent();

            // With 4 components the alpha container is shown and its chooser bound to the picker's
            // Alpha; with 3 it is collapsed and left unbound.
            if(ParentColorEditor.Dimension > 3)
            {
                _AlphaContainer.Visibility = Visibility.Visible;
                Tools.CreateBinding(Alpha.AlphaChooser, AlphaChooser.AlphaProperty, ParentColorEditor.ColorPicker, "Alpha");
            }
            else
            { 
                _AlphaContainer.Visibility = Visibility.Collapsed;
            }
            
            
            // Controls are seeded from the picker before binding: intensity ranges from 0 to the
            // picker's MaximumExposure, and saturation from 0 to 1.
            HUE.HUEChooser.Hue					= ParentColorEditor.ColorPicker.Hue;
            Intensity.Minimum					= 0.0f;
            Intensity.Maximum					= ParentColorEditor.ColorPicker.MaximumExposure;
            Intensity.Value						= ParentColorEditor.ColorPicker.Intensity; 
            Saturation.Minimum					= 0.0f;
            Saturation.Maximum					= 1.0f;
            Saturation.Value					= ParentColorEditor.ColorPicker.Saturation;

            // Tools.CreateBinding connects each control's dependency property to the picker
            // property of the given name.
            Tools.CreateBinding(HUE.HUEChooser, HueChooser.HueProperty, ParentColorEditor.ColorPicker, "Hue");
            Tools.CreateBinding(Intensity, SliderValueControl.ValueProperty, ParentColorEditor.ColorPicker, "Intensity");
            Tools.CreateBinding(Saturation, SliderValueControl.ValueProperty, ParentColorEditor.ColorPicker, "Saturation");
        }
        
        public ColorEditorExtended(ColorEditor ParentEditor, PropertyItem property)
        {
            this.DataContext = ParentEditor;
            this.ParentColorEditor = ParentEditor;
            InitializeComponent();
            // The same alpha rule as in the other constructor applies: alpha is shown and bound
            // only when the dimension exceeds 3.
            if(ParentColorEditor.Dimension > 3)
            {
                _AlphaContainer.Visibility = Visibility.Visible;
                Tools.CreateBinding(Alpha.AlphaChooser, AlphaChooser.AlphaProperty, ParentColorEditor.ColorPicker, "Alpha");
            }
            else
            { 
                _AlphaContainer.Visibility = Visibility.Collapsed;
            }
            
            Intensity.Minimum					= 0.0f;
            Intensity.Maximum					= ParentColorEditor.ColorPicker.MaximumExposure;
            Intensity.Value						= ParentColorEditor.ColorPicker.Intensity; 
            
            HUE.HUEChooser.Hue					= ParentColorEditor.ColorPicker.Hue;
            Saturation.Minimum					= 0.0f;
            Saturation.Maximum					= 1.0f;
            Saturation.Value					= ParentColorEditor.ColorPicker.Saturation;

            Tools.CreateBinding(HUE.HUEChooser, HueChooser.HueProperty, ParentColorEditor.ColorPicker, "Hue");
            Tools.CreateBinding(Intensity, SliderValueControl.ValueProperty, ParentColorEditor.ColorPicker, "Intensity");
            Tools.CreateBinding(Saturation, SliderValueControl.ValueProperty, ParentColorEditor.ColorPicker, "Saturation");

        }

        #endregion

        #region Properties

        /// <summary>
        /// Wrappers around the XAML-named parts, used by the constructors to reach the inner
        /// choosers and sliders.
        /// </summary>
        public HueSlider HUE
        {
            get { return _HUE; }
        }

       	public AlphaSlider Alpha
        {
            get { return _Alpha; }
        }
        
        public SliderValueControl Intensity
        {
            get { return _Intensity; }
        }
        
        public SliderValueControl Saturation
        {
            get { return _Saturation; }
        }

        #endregion
    }
}
