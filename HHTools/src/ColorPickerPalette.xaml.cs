/*
 * Implements a WPF palette control with a current Color and sixteen preset swatches. Each swatch
 * property ColorPresetN starts as a dynamic reference to the resource ColorBrushPresetN, so
 * palettes that resolve the same resource show the same brush. A left click on swatch N copies
 * that swatch's color into Color. A middle click writes Color into the resource brush, then
 * assigns that brush to swatch N on every palette in the static Instances list. The constructor
 * and Loaded add palettes to that list and Unloaded and the finalizer remove them, so the
 * broadcast reaches only palettes registered there at click time.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace HHTools
{
	/// <summary>
	/// Interaction logic for ColorPickerPalette.xaml
	/// </summary>
	public partial class ColorPickerPalette : UserControl
	{
		/// <summary>
		/// InitializeComponent runs first so the XAML tree exists before the resource references
		/// are set. Each reference is looked up by key in this control's resource scope, its
		/// ancestors and the application resources. It follows the key if the resource under it is
		/// replaced later.
		/// </summary>
		public ColorPickerPalette()
		{
			this.InitializeComponent();
			// If the resolved brush differs from the default Brushes.White, resolving this
			// reference raises OnColorPreset1Changed. A later local SetValue on ColorPreset1
			// replaces the reference with a fixed value. The same holds for the fifteen calls
			// below, except that their change callbacks do nothing.
			this.SetResourceReference(ColorPreset1Property, "ColorBrushPreset1");
			this.SetResourceReference(ColorPreset2Property, "ColorBrushPreset2");
			this.SetResourceReference(ColorPreset3Property, "ColorBrushPreset3");
			this.SetResourceReference(ColorPreset4Property, "ColorBrushPreset4");
			this.SetResourceReference(ColorPreset5Property, "ColorBrushPreset5");
			this.SetResourceReference(ColorPreset6Property, "ColorBrushPreset6");
			this.SetResourceReference(ColorPreset7Property, "ColorBrushPreset7");
			this.SetResourceReference(ColorPreset8Property, "ColorBrushPreset8");
			this.SetResourceReference(ColorPreset9Property, "ColorBrushPreset9");
			this.SetResourceReference(ColorPreset10Property, "ColorBrushPreset10");
			this.SetResourceReference(ColorPreset11Property, "ColorBrushPreset11");
			this.SetResourceReference(ColorPreset12Property, "ColorBrushPreset12");
			this.SetResourceReference(ColorPreset13Property, "ColorBrushPreset13");
			this.SetResourceReference(ColorPreset14Property, "ColorBrushPreset14");
			this.SetResourceReference(ColorPreset15Property, "ColorBrushPreset15");
			this.SetResourceReference(ColorPreset16Property, "ColorBrushPreset16");
			// The static Instances list holds every palette built and not yet unloaded. The
			// middle-click handlers walk it to push a changed swatch to all of them.
			Instances.Add(this);
			// Unloaded removes the palette, so one taken out of the tree and loaded again must
			// re-register here. The Contains check keeps the first Loaded, which follows the
			// constructor's Add, from adding a duplicate entry.
			this.Loaded += (s, e) => { if (!Instances.Contains(this)) Instances.Add(this); };
			// While unloaded, a palette gets no middle-click broadcasts and keeps whatever swatch
			// brushes it last had.
			this.Unloaded += (s, e) => Instances.Remove(this);
		}

		/// <summary>
		/// List.Remove returns false and changes nothing when Unloaded has already removed this
		/// palette.
		/// </summary>
		~ColorPickerPalette()
		{
			Instances.Remove(this);
		}

		/// <summary>
		/// Membership in this list is shared by every palette and changes only in the constructor,
		/// the Loaded and Unloaded handlers and the finalizer. It is a plain List with no locking; all the shown reads and writes
		/// run from UI code.
		/// </summary>
		public static List<ColorPickerPalette> Instances = new List<ColorPickerPalette>();
		#region Properties
		/// <summary>
		/// Current selection, default Colors.White. Left-clicking a swatch writes it and
		/// middle-clicking reads it. Its change callback is empty, so nothing in this class reacts
		/// when it changes.
		/// </summary>
		public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(ColorPickerPalette), new UIPropertyMetadata(Colors.White, OnColorChanged));
		public Color Color
		{
			get
			{
				return (Color)GetValue(ColorProperty);
			}
			set
			{
				SetValue(ColorProperty, value);
			}
		}

		/// <summary>
		/// Default Brushes.White with an empty change callback. Neither the constructor nor the
		/// click handlers read or write it.
		/// </summary>
		public static readonly DependencyProperty ColorPreviewProperty = DependencyProperty.Register("ColorPreview", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreviewChanged));
		public Brush ColorPreview
		{
			get
			{
				return (Brush)GetValue(ColorPreviewProperty);
			}
			set
			{
				SetValue(ColorPreviewProperty, value);
			}
		}

		/// <summary>
		/// Same pattern as ColorPreview: default Brushes.White, an empty callback, and not touched
		/// by the handlers.
		/// </summary>
		public static readonly DependencyProperty OldColorProperty = DependencyProperty.Register("OldColor", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnOldColorChanged));
		public Brush OldColor
		{
			get
			{
				return (Brush)GetValue(OldColorProperty);
			}
			set
			{
				SetValue(OldColorProperty, value);
			}
		}

		/// <summary>
		/// Swatch 1. The default Brushes.White applies only until the constructor's resource
		/// reference resolves. Unlike the other fifteen swatches, its change callback pushes the
		/// new brush's color into the shared resource.
		/// </summary>
		public static readonly DependencyProperty ColorPreset1Property = DependencyProperty.Register("ColorPreset1", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreset1Changed));
		public Brush ColorPreset1
		{
			get
			{
				return (Brush)GetValue(ColorPreset1Property);
			}
			set
			{
				SetValue(ColorPreset1Property, value);
			}
		}

		/// <summary>
		/// Swatches 2 to 16 repeat swatch 1's pattern with their own key and handler. Their change
		/// callbacks are empty, so assigning one of these properties from outside does not update
		/// its resource brush.
		/// </summary>
		public static readonly DependencyProperty ColorPreset2Property = DependencyProperty.Register("ColorPreset2", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreset2Changed));
		public Brush ColorPreset2
		{
			get
			{
				return (Brush)GetValue(ColorPreset2Property);
			}
			set
			{
				SetValue(ColorPreset2Property, value);
			}
		}

		public static readonly DependencyProperty ColorPreset3Property = DependencyProperty.Register("ColorPreset3", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreset3Changed));
		public Brush ColorPreset3
		{
			get
			{
				return (Brush)GetValue(ColorPreset3Property);
			}
			set
			{
				SetValue(ColorPreset3Property, value);
			}
		}

		public static readonly DependencyProperty ColorPreset4Property = DependencyProperty.Register("ColorPreset4", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreset4Changed));
		public Brush ColorPreset4
		{
			get
			{
				return (Brush)GetValue(ColorPreset4Property);
			}
			set
			{
				SetValue(ColorPreset4Property, value);
			}
		}

		public static readonly DependencyProperty ColorPreset5Property = DependencyProperty.Register("ColorPreset5", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreset5Changed));
		public Brush ColorPreset5
		{
			get
			{
				return (Brush)GetValue(ColorPreset5Property);
			}
			set
			{
				SetValue(ColorPreset5Property, value);
			}
		}

		public static readonly DependencyProperty ColorPreset6Property = DependencyProperty.Register("ColorPreset6", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreset6Changed));
		public Brush ColorPreset6
		{
			get
			{
				return (Brush)GetValue(ColorPreset6Property);
			}
			set
			{
				SetValue(ColorPreset6Property, value);
			}
		}

		public static readonly DependencyProperty ColorPreset7Property = DependencyProperty.Register("ColorPreset7", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreset7Changed));
		public Brush ColorPreset7
		{
			get
			{
				return (Brush)GetValue(ColorPreset7Property);
			}
			set
			{
				SetValue(ColorPreset7Property, value);
			}
		}

		public static readonly DependencyProperty ColorPreset8Property = DependencyProperty.Register("ColorPreset8", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreset8Changed));
		public Brush ColorPreset8
		{
			get
			{
				return (Brush)GetValue(ColorPreset8Property);
			}
			set
			{
				SetValue(ColorPreset8Property, value);
			}
		}

		public static readonly DependencyProperty ColorPreset9Property = DependencyProperty.Register("ColorPreset9", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreset9Changed));
		public Brush ColorPreset9
		{
			get
			{
				return (Brush)GetValue(ColorPreset9Property);
			}
			set
			{
				SetValue(ColorPreset9Property, value);
			}
		}

		public static readonly DependencyProperty ColorPreset10Property = DependencyProperty.Register("ColorPreset10", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreset10Changed));
		public Brush ColorPreset10
		{
			get
			{
				return (Brush)GetValue(ColorPreset10Property);
			}
			set
			{
				SetValue(ColorPreset10Property, value);
			}
		}

		public static readonly DependencyProperty ColorPreset11Property = DependencyProperty.Register("ColorPreset11", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreset11Changed));
		public Brush ColorPreset11
		{
			get
			{
				return (Brush)GetValue(ColorPreset11Property);
			}
			set
			{
				SetValue(ColorPreset11Property, value);
			}
		}

		public static readonly DependencyProperty ColorPreset12Property = DependencyProperty.Register("ColorPreset12", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreset12Changed));
		public Brush ColorPreset12
		{
			get
			{
				return (Brush)GetValue(ColorPreset12Property);
			}
			set
			{
				SetValue(ColorPreset12Property, value);
			}
		}

		public static readonly DependencyProperty ColorPreset13Property = DependencyProperty.Register("ColorPreset13", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreset13Changed));
		public Brush ColorPreset13
		{
			get
			{
				return (Brush)GetValue(ColorPreset13Property);
			}
			set
			{
				SetValue(ColorPreset13Property, value);
			}
		}

		public static readonly DependencyProperty ColorPreset14Property = DependencyProperty.Register("ColorPreset14", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreset14Changed));
		public Brush ColorPreset14
		{
			get
			{
				return (Brush)GetValue(ColorPreset14Property);
			}
			set
			{
				SetValue(ColorPreset14Property, value);
			}
		}

		public static readonly DependencyProperty ColorPreset15Property = DependencyProperty.Register("ColorPreset15", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreset15Changed));
		public Brush ColorPreset15
		{
			get
			{
				return (Brush)GetValue(ColorPreset15Property);
			}
			set
			{
				SetValue(ColorPreset15Property, value);
			}
		}

		/// <summary>
		/// Last swatch. A further swatch would need its own property, a SetResourceReference call
		/// in the constructor, a change callback and a click handler like these.
		/// </summary>
		public static readonly DependencyProperty ColorPreset16Property = DependencyProperty.Register("ColorPreset16", typeof(Brush), typeof(ColorPickerPalette), new UIPropertyMetadata(Brushes.White, OnColorPreset16Changed));
		public Brush ColorPreset16
		{
			get
			{
				return (Brush)GetValue(ColorPreset16Property);
			}
			set
			{
				SetValue(ColorPreset16Property, value);
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Registered as Color's change callback and left empty. A new Color is not copied to any
		/// swatch, preview or old-color brush here.
		/// </summary>
		public static void OnColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
		}

		public static void OnColorPreviewChanged(object o, DependencyPropertyChangedEventArgs e)
		{
		}

		public static void OnOldColorChanged(object o, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Runs on each change of ColorPreset1's effective value, such as the first resolution of
		/// the resource reference or a middle-click broadcast that brings a different brush. o is
		/// the palette whose property changed, because the property is registered on this type. It
		/// copies the new brush's color into the ColorBrushPreset1 that this palette's scope
		/// resolves. When the new value is that same resource brush, the write leaves the color as
		/// it was.
		/// </summary>
		public static void OnColorPreset1Changed(object o, DependencyPropertyChangedEventArgs e)
		{
			ColorPickerPalette cpp = o as ColorPickerPalette;

			// FindResource throws ResourceReferenceKeyNotFoundException when no scope up to the
			// application holds the key. Both this cast and the one below assume SolidColorBrush:
			// another brush type gives null, and the Color access then throws.
			SolidColorBrush brush = cpp.FindResource("ColorBrushPreset1") as SolidColorBrush;
			brush.Color = (cpp.ColorPreset1 as SolidColorBrush).Color;
		}
		/// <summary>
		/// Swatch 1's mouse-button handler. A left click selects the swatch, a middle click stores
		/// the current Color into it on every palette, and other buttons do nothing.
		/// </summary>
		private void OnPreset1(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				// Assumes ColorPreset1 holds a SolidColorBrush. Setting Color to the value it
				// already has raises no change notification.
				Color = (ColorPreset1 as SolidColorBrush).Color;
			}
			else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
			{
				// The resource brush is changed in place first, so every element already drawing
				// with that brush object repaints before the loop runs. Example: with Color =
				// #FF336699, after the click the resource brush and each registered palette's
				// ColorPreset1 show #FF336699.
				SolidColorBrush brush = this.FindResource("ColorBrushPreset1") as SolidColorBrush;
				brush.Color = this.Color;
				// Each assignment sets a local value, replacing that palette's dynamic resource
				// reference with this brush object. Where the palette's previous value was a
				// different brush, OnColorPreset1Changed then copies the color into the
				// ColorBrushPreset1 that palette's scope finds.
				for (int i = 0; i < Instances.Count; i++)
				{
					// Every palette ends up sharing one brush object, so a later in-place change
					// to it shows on all of them together.
					Instances[i].ColorPreset1 = brush;
				}
			}
		}

		public static void OnColorPreset2Changed(object o, DependencyPropertyChangedEventArgs e)
		{

		}
		/// <summary>
		/// Swatch 2 follows OnPreset1's logic. Because OnColorPreset2Changed is empty, the
		/// broadcast only changes the resource brush and each palette's property value.
		/// </summary>
		private void OnPreset2(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				Color = (ColorPreset2 as SolidColorBrush).Color;
			}
			else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
			{
				// Changing the resource brush before assigning it means the loop below hands out a
				// brush that already carries the new color.
				SolidColorBrush brush = this.FindResource("ColorBrushPreset2") as SolidColorBrush;
				brush.Color = this.Color;
				for (int i = 0; i < Instances.Count; i++)
				{
					// Setting a local value here ends this palette's dynamic link to
					// ColorBrushPreset2. If that key is later given a new resource, this palette
					// keeps the old brush object.
					Instances[i].ColorPreset2 = brush;
				}
			}
		}

		public static void OnColorPreset3Changed(object o, DependencyPropertyChangedEventArgs e)
		{

		}
		/// <summary>
		/// Swatch 3 variant of OnPreset1, using ColorPreset3 and ColorBrushPreset3 with an empty
		/// change callback.
		/// </summary>
		private void OnPreset3(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				Color = (ColorPreset3 as SolidColorBrush).Color;
			}
			else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
			{
				SolidColorBrush brush = this.FindResource("ColorBrushPreset3") as SolidColorBrush;
				brush.Color = this.Color;
				for (int i = 0; i < Instances.Count; i++)
				{
					Instances[i].ColorPreset3 = brush;
				}
			}
		}

		public static void OnColorPreset4Changed(object o, DependencyPropertyChangedEventArgs e)
		{

		}
		/// <summary>
		/// Swatch 4 variant: a left click reads ColorPreset4 into Color, a middle click writes
		/// Color into ColorBrushPreset4 and spreads that brush.
		/// </summary>
		private void OnPreset4(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				Color = (ColorPreset4 as SolidColorBrush).Color;
			}
			else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
			{
				SolidColorBrush brush = this.FindResource("ColorBrushPreset4") as SolidColorBrush;
				brush.Color = this.Color;
				for (int i = 0; i < Instances.Count; i++)
				{
					Instances[i].ColorPreset4 = brush;
				}
			}
		}

		public static void OnColorPreset5Changed(object o, DependencyPropertyChangedEventArgs e)
		{

		}
		/// <summary>
		/// Swatch 5 variant of the same left/middle logic.
		/// </summary>
		private void OnPreset5(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				Color = (ColorPreset5 as SolidColorBrush).Color;
			}
			else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
			{
				SolidColorBrush brush = this.FindResource("ColorBrushPreset5") as SolidColorBrush;
				brush.Color = this.Color;
				for (int i = 0; i < Instances.Count; i++)
				{
					Instances[i].ColorPreset5 = brush;
				}
			}
		}

		public static void OnColorPreset6Changed(object o, DependencyPropertyChangedEventArgs e)
		{

		}
		/// <summary>
		/// Swatch 6 variant of the same left/middle logic.
		/// </summary>
		private void OnPreset6(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				Color = (ColorPreset6 as SolidColorBrush).Color;
			}
			else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
			{
				SolidColorBrush brush = this.FindResource("ColorBrushPreset6") as SolidColorBrush;
				brush.Color = this.Color;
				for (int i = 0; i < Instances.Count; i++)
				{
					Instances[i].ColorPreset6 = brush;
				}
			}
		}

		public static void OnColorPreset7Changed(object o, DependencyPropertyChangedEventArgs e)
		{

		}
		/// <summary>
		/// Swatch 7 variant of the same left/middle logic.
		/// </summary>
		private void OnPreset7(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				Color = (ColorPreset7 as SolidColorBrush).Color;
			}
			else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
			{
				SolidColorBrush brush = this.FindResource("ColorBrushPreset7") as SolidColorBrush;
				brush.Color = this.Color;
				for (int i = 0; i < Instances.Count; i++)
				{
					Instances[i].ColorPreset7 = brush;
				}
			}
		}

		public static void OnColorPreset8Changed(object o, DependencyPropertyChangedEventArgs e)
		{

		}
		/// <summary>
		/// Swatch 8 variant of the same left/middle logic.
		/// </summary>
		private void OnPreset8(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				Color = (ColorPreset8 as SolidColorBrush).Color;
			}
			else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
			{
				SolidColorBrush brush = this.FindResource("ColorBrushPreset8") as SolidColorBrush;
				brush.Color = this.Color;
				for (int i = 0; i < Instances.Count; i++)
				{
					Instances[i].ColorPreset8 = brush;
				}
			}
		}

		public static void OnColorPreset9Changed(object o, DependencyPropertyChangedEventArgs e)
		{

		}
		/// <summary>
		/// Swatch 9 variant of the same left/middle logic.
		/// </summary>
		private void OnPreset9(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				Color = (ColorPreset9 as SolidColorBrush).Color;
			}
			else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
			{
				SolidColorBrush brush = this.FindResource("ColorBrushPreset9") as SolidColorBrush;
				brush.Color = this.Color;
				for (int i = 0; i < Instances.Count; i++)
				{
					Instances[i].ColorPreset9 = brush;
				}
			}
		}

		public static void OnColorPreset10Changed(object o, DependencyPropertyChangedEventArgs e)
		{

		}
		/// <summary>
		/// Swatch 10 variant. The key string and the property assigned in the loop must both name
		/// swatch 10, or a middle click updates one swatch's resource and another swatch's
		/// property.
		/// </summary>
		private void OnPreset10(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				Color = (ColorPreset10 as SolidColorBrush).Color;
			}
			else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
			{
				SolidColorBrush brush = this.FindResource("ColorBrushPreset10") as SolidColorBrush;
				brush.Color = this.Color;
				for (int i = 0; i < Instances.Count; i++)
				{
					Instances[i].ColorPreset10 = brush;
				}
			}
		}

		public static void OnColorPreset11Changed(object o, DependencyPropertyChangedEventArgs e)
		{

		}
		/// <summary>
		/// Swatch 11 variant of the same left/middle logic.
		/// </summary>
		private void OnPreset11(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				Color = (ColorPreset11 as SolidColorBrush).Color;
			}
			else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
			{
				SolidColorBrush brush = this.FindResource("ColorBrushPreset11") as SolidColorBrush;
				brush.Color = this.Color;
				for (int i = 0; i < Instances.Count; i++)
				{
					Instances[i].ColorPreset11 = brush;
				}
			}
		}

		public static void OnColorPreset12Changed(object o, DependencyPropertyChangedEventArgs e)
		{

		}
		/// <summary>
		/// Swatch 12 variant of the same left/middle logic.
		/// </summary>
		private void OnPreset12(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				Color = (ColorPreset12 as SolidColorBrush).Color;
			}
			else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
			{
				SolidColorBrush brush = this.FindResource("ColorBrushPreset12") as SolidColorBrush;
				brush.Color = this.Color;
				for (int i = 0; i < Instances.Count; i++)
				{
					Instances[i].ColorPreset12 = brush;
				}
			}
		}

		public static void OnColorPreset13Changed(object o, DependencyPropertyChangedEventArgs e)
		{

		}
		/// <summary>
		/// Swatch 13 variant of the same left/middle logic.
		/// </summary>
		private void OnPreset13(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				Color = (ColorPreset13 as SolidColorBrush).Color;
			}
			else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
			{
				SolidColorBrush brush = this.FindResource("ColorBrushPreset13") as SolidColorBrush;
				brush.Color = this.Color;
				for (int i = 0; i < Instances.Count; i++)
				{
					Instances[i].ColorPreset13 = brush;
				}
			}
		}

		public static void OnColorPreset14Changed(object o, DependencyPropertyChangedEventArgs e)
		{

		}
		/// <summary>
		/// Swatch 14 variant of the same left/middle logic.
		/// </summary>
		private void OnPreset14(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				Color = (ColorPreset14 as SolidColorBrush).Color;
			}
			else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
			{
				SolidColorBrush brush = this.FindResource("ColorBrushPreset14") as SolidColorBrush;
				brush.Color = this.Color;
				for (int i = 0; i < Instances.Count; i++)
				{
					Instances[i].ColorPreset14 = brush;
				}
			}
		}

		public static void OnColorPreset15Changed(object o, DependencyPropertyChangedEventArgs e)
		{

		}
		/// <summary>
		/// Swatch 15 variant of the same left/middle logic.
		/// </summary>
		private void OnPreset15(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				Color = (ColorPreset15 as SolidColorBrush).Color;
			}
			else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
			{
				SolidColorBrush brush = this.FindResource("ColorBrushPreset15") as SolidColorBrush;
				brush.Color = this.Color;
				for (int i = 0; i < Instances.Count; i++)
				{
					Instances[i].ColorPreset15 = brush;
				}
			}
		}

		public static void OnColorPreset16Changed(object o, DependencyPropertyChangedEventArgs e)
		{

		}
		/// <summary>
		/// Swatch 16 variant of OnPreset1. It uses ColorPreset16 and ColorBrushPreset16 and, like
		/// swatches 2 to 15, its change callback is empty.
		/// </summary>
		private void OnPreset16(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				// Requires ColorPreset16 to be a SolidColorBrush, as in every other left-click
				// branch.
				Color = (ColorPreset16 as SolidColorBrush).Color;
			}
			else if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
			{
				// If ColorBrushPreset16 is missing from every scope, FindResource throws before
				// any palette is updated.
				SolidColorBrush brush = this.FindResource("ColorBrushPreset16") as SolidColorBrush;
				brush.Color = this.Color;
				for (int i = 0; i < Instances.Count; i++)
				{
					// Iterates Instances by index at the moment of the click. A palette unloaded
					// at that point is not in the list and keeps its previous swatch 16 brush.
					Instances[i].ColorPreset16 = brush;
				}
			}
		}
		#endregion
		
	}
}
