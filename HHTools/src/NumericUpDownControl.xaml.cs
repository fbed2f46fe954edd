/*
 * A numeric spinner control whose Value dependency property, which defaults to 1.0, is stepped by
 * one. The Up and Down keys run class-level routed commands, and the control's own up and down
 * handlers do the same. Both paths end in the virtual OnIncrease and OnDecrease methods, so a
 * subclass can change the step in one place.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HHTools
{
	public partial class NumericUpDownControl : UserControl
	{
		#region Dependency properties

		public static readonly DependencyProperty ValueProperty = DependencyProperty
			.Register("Value", typeof (double), typeof (NumericUpDownControl),
			          new PropertyMetadata(1.0, OnValueChanged));

		#endregion

		#region Routed commands

		private static RoutedCommand _increaseCommand;
		private static RoutedCommand _decreaseCommand;

		#endregion

		#region ctor

		public NumericUpDownControl()
		{
			// Commands are built before InitializeComponent, so the static IncreaseCommand and
			// DecreaseCommand are already set when the XAML loads.
			InitializeCommands();
			InitializeComponent();
		}

		#endregion

		#region Command properties

		public static RoutedCommand IncreaseCommand
		{
			get { return _increaseCommand; }
		}

		public static RoutedCommand DecreaseCommand
		{
			get { return _decreaseCommand; }
		}

		#endregion

		#region Command init

		private static void InitializeCommands()
		{
			// init increase command
			_increaseCommand = new RoutedCommand("IncreaseCommand", typeof (NumericUpDownControl));
			// Class bindings apply to every instance of this type, so any NumericUpDownControl
			// reacts to the Up and Down keys.
			CommandManager.RegisterClassCommandBinding(typeof (NumericUpDownControl), new CommandBinding(_increaseCommand, OnIncreaseCommand));
			CommandManager.RegisterClassInputBinding(typeof (NumericUpDownControl), new InputBinding(_increaseCommand, new KeyGesture(Key.Up)));

			// init decrease command
			_decreaseCommand = new RoutedCommand("DecreaseCommand", typeof (NumericUpDownControl));
			CommandManager.RegisterClassCommandBinding(typeof (NumericUpDownControl), new CommandBinding(_decreaseCommand, OnDecreaseCommand));
			CommandManager.RegisterClassInputBinding(typeof (NumericUpDownControl), new InputBinding(_decreaseCommand, new KeyGesture(Key.Down)));
		}

		#endregion

		#region Command methods



		/// <summary>
		/// The sender is the element that handled the command; the call is skipped if it is not
		/// this control type.
		/// </summary>
		private static void OnIncreaseCommand(object sender, ExecutedRoutedEventArgs e)
		{
			var ctrl = sender as NumericUpDownControl;
			if (ctrl != null)
				ctrl.OnIncrease();
		}

		private static void OnDecreaseCommand(object sender, ExecutedRoutedEventArgs e)
		{
			var ctrl = sender as NumericUpDownControl;
			if (ctrl != null)
				ctrl.OnDecrease();
		}

		#endregion

		#region virtual command methods

		/// <summary>
		/// Adds 1 with no upper or lower limit, so the value can grow or shrink without bound.
		/// </summary>
		protected virtual void OnIncrease()
		{
			Value += 1;
		}

		protected virtual void OnDecrease()
		{
			Value -= 1;
		}

		#endregion

		#region Value property

		public double Value
		{
			get { return (double) GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}


		/// <summary>
		/// Routed event handlers that step the value exactly as the keyboard commands do.
		/// </summary>
		private void OnUp(object sender, RoutedEventArgs e)
		{
			OnIncrease();
		}

		private void OnDown(object sender, RoutedEventArgs e)
		{
			OnDecrease();
		}


		#endregion
	}
}
