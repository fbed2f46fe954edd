/*
 * Hosts one script object in a docked AvalonEdit text editor and shows the results of building it.
 * The editor text and the object's "Expression" field are kept in step: the field's notifier
 * copies outside changes into the editor, and apply, save or slider edits write the text back.
 * Build output arrives through RefreshBuildReport. Its report string is split into disassembly,
 * bytecode and per-line timings, which fill bound lists and a per-line heatmap. A static registry
 * keyed by name holds one editor per script, so the factory and the static helpers can reach all
 * open editors. While the control is loaded, a one-second timer requests fresh timings, and
 * _IsDisassRefreshPending allows only one request at a time until a report arrives.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;


using System.Xml;
using System.Windows.Threading;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

using System.Windows.Shapes;



using System.Timers;

using WPFControls = System.Windows.Controls;

using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

using HHTools;

using HHTools.Controls;

using HHTools.Editors;

namespace HHTools.Editors
{
	/// <summary>
	/// Interaction logic for ScriptEditorInstance.xaml
	/// </summary>
	public partial class ScriptEditorInstance : DockableEditor, INotifyPropertyChanged
	{
		/// <summary>
		/// The routed commands are static and shared by all instances; the constructor attaches
		/// their key gestures and binds them on each instance.
		/// </summary>
		private static RoutedUICommand completionCommand = new RoutedUICommand("Completion", "Completion", typeof(ScriptEditorInstance));
		private static RoutedUICommand applyCommand = new RoutedUICommand("Apply", "Apply", typeof(ScriptEditorInstance));
		/// <summary>
		/// Draws per-line background colors; ViewPerformance fills it, and OnDocumentChanged clears
		/// it on every edit so stale costs never stay on moved lines.
		/// </summary>
		private LineHighlightRenderer			lineRenderer = null;
		/// <summary>
		/// Highlights constant spans while Left Ctrl is held; also cleared on every document
		/// change.
		/// </summary>
		private WordHighlightRenderer			wordRenderer = null;
		private static RoutedUICommand searchCurrentWordCommand = new RoutedUICommand("SearchCurrentWordCommand", "SearchCurrentWordCommand", typeof(ScriptEditorInstance));
		private static RoutedUICommand searchCommand = new RoutedUICommand("Search", "Search", typeof(ScriptEditorInstance));
		private static RoutedUICommand focusQuickSearchCommand = new RoutedUICommand("FocusQuickSearch", "FocusQuickSearch", typeof(ScriptEditorInstance));
		private static RoutedUICommand searchNextCommand = new RoutedUICommand("SearchNext", "SearchNext", typeof(ScriptEditorInstance));
		private static RoutedUICommand searchPreviousCommand = new RoutedUICommand("SearchPrevious", "SearchPrevious", typeof(ScriptEditorInstance));

		/// <summary>
		/// Open editors keyed by the script's FullName, or by file path + "/" + name after
		/// UpdateKey. The constructor adds the entry and OnClosed removes it. Dictionary.Add throws
		/// on a duplicate key, so editors are meant to be created through
		/// GetScriptEditorInstanceFromObjectAndCreateIFN, which returns the registered one first.
		/// </summary>
		public static Dictionary<String, ScriptEditorInstance>			m_RegisteredScriptEditors = new Dictionary<String, ScriptEditorInstance>();

		public HHBaseObject								Script;

		/// <summary>
		/// Maps an opcode mnemonic to its tooltip text; keys are matched against the part of a
		/// bytecode token before the first ':'.
		/// </summary>
		private Dictionary<String, String>				m_OpcodeToDescriptionMap;

		private BaseEditor								ParentEditor;

		/// <summary>
		/// Set when a timings request is sent and cleared when a build or timings report arrives,
		/// so the timer never queues a second request behind an unanswered one.
		/// </summary>
		private bool									_IsDisassRefreshPending = false;
		private System.Timers.Timer						_UpdateTimer;

		private string									m_RegisteredName;

		public CommandBinding							CloseCommand;
		public CommandBinding							SaveCommand;
		public CommandBinding							ApplyCommand;
		public CommandBinding							SearchCommand;
		public CommandBinding							SearchCurrentWordCommand;
		public CommandBinding							SearchNextCommand;
		public CommandBinding							SearchPreviousCommand;
		public CommandBinding							CompletionCommand;

		/// <summary>
		/// Text as it stood when the editor opened; answering "No" on close writes it back to the
		/// field before saving.
		/// </summary>
		public string									OldScript;
		private bool									_Closed;
		private ScriptCompletionWindow					m_CompletionWindow;

		/// <summary>
		/// The m_ReportList* properties are bound through DataContext = this, and OnPropertyChanged
		/// raises their names as literal strings, so renaming one means changing those strings too.
		/// </summary>
		public string			m_ReportListBytecodeHeader { get; set; }
		public List<BytecodeData>	m_ReportListBytecode { get; set; }

		public string				m_ReportListDisasHeader { get; set; }
		public List<DisasInstructionData>	m_ReportListDisas { get; set; }

		public List<ExternalsData>	m_ReportListExternals { get; set; }

		/// <summary>
		/// Re-keys the registry when the owning file's path changes. For example, key "old/S"
		/// becomes "new/S" for a script named S. The key is moved only if the old one is
		/// registered.
		/// </summary>
		public override void				UpdateKey(string oldFilePath, string newFilePath)
		{
			string		oldRegisteredName = oldFilePath + "/" + Script.Name;
			string		newRegisteredName = newFilePath + "/" + Script.Name;
			if (m_RegisteredScriptEditors.ContainsKey(oldRegisteredName))
			{
				m_RegisteredScriptEditors.Remove(oldRegisteredName);
				m_RegisteredScriptEditors.Add(newRegisteredName, this);
			}
			// Kept separate from the dictionary update so OnClosed removes whatever key is
			// current.
			if (m_RegisteredName == oldRegisteredName)
			{
				m_RegisteredName = newRegisteredName;
			}
		}

		// lerps from green to red, based on heatmap
		public static Color GetHeatmapColorFromCost(float intensity, float maxCost, float alphaBase = 32, float alphaScale = 48)
		{
			// Non-negative values are costs scaled against maxCost. -1 and -2 are the error and
			// warning markers set by _RefreshLineTimings, and any other negative value gets the
			// grey marker.
			byte	r = 0, g = 0, b = 0, a;
			
			if (intensity >= 0)
			{
				// n is the cost clamped to [0,1]. n1 rises from 0.07 and n2 falls to zero at 0.4,
				// and dividing 255 by the larger one puts the dominant channel at 255. For
				// intensity 50 and maxCost 200: n=0.25, n1≈0.1935, n2=0.25, max=1020, which gives
				// r=197, g=255 and a=32+0.5*48=56.
				float	n = Math.Min(intensity / maxCost, 1.0f);
				float n1 = Math.Max(n - 0.07f, 0) / 0.93f;
				float n2 = Math.Max(0.4f - n, 0) / 0.6f;
				float	max = 255.0f / Math.Max(n1, n2);
				r = Convert.ToByte(n1 * max);
				g = Convert.ToByte(n2 * max);
				b = 0;
				// With the defaults, alpha grows with the square root of n, from 32 at zero cost
				// to 80 at or above maxCost.
				a = Convert.ToByte(alphaBase + Math.Sqrt(n) * alphaScale);
			}
			else if (intensity == -1)
			{
				r = 255;
				g = 0;
				b = 0;
				a = 128;
			}
			else if (intensity == -2)
			{
				r = 255;
				g = 128;
				b = 0;
				a = 128;
			}
			else
			{
				r = 170;
				g = 170;
				b = 170;
				a = 128;				
			}

			return Color.FromArgb(a, r, g, b);
		}

		public static ScriptEditorInstance	GetScriptEditorInstanceFromObjectAndCreateIFN(BaseEditor parent, HHBaseObject script)
		{
			// A null script yields null; a registered name returns the existing editor, and
			// otherwise the new editor registers itself in its constructor.
			if (script == null)
				return null;
			if (m_RegisteredScriptEditors.ContainsKey(script.FullName))
				return m_RegisteredScriptEditors[script.FullName];
			return new ScriptEditorInstance(parent, script);
		}

		public static void				BuildAllScriptsFromFile(String filename)
		{
			// Force compilation of all script editors open, for a certain file.
			// This is useful when including a file, for instance, so that we don't
			// have unwanted side effects
			foreach (KeyValuePair<String, ScriptEditorInstance> kvp in m_RegisteredScriptEditors)
			{
				// The key test is a plain substring match, so any registered name containing the
				// given text is compiled.
				if (kvp.Key.Contains(filename))
					kvp.Value.CompileNewScript();
			}
		}

		/// <summary>
		/// Calls Wait on the Expression field of each editor whose key contains the file's path;
		/// the save handler calls it right after BuildAllScriptsFromFile and before saving the
		/// file.
		/// </summary>
		public static void				WaitBuildAllScriptsFromFile(HHBaseObjectFile file)
		{
			foreach (KeyValuePair<String, ScriptEditorInstance> kvp in m_RegisteredScriptEditors)
			{
				if (kvp.Key.Contains(file.Path))
					kvp.Value.Script["Expression"].Wait();
			}
		}

		public static void				HookMessageErrorAllScript()
		{
			foreach (KeyValuePair<String, ScriptEditorInstance> kvp in m_RegisteredScriptEditors)
			{
				// Synchronous counterpart of the per-instance _HookMessageError, applied to every
				// registered editor.
				kvp.Value.Script.InvokeDelegate("HookMessageError", kvp.Value.Script.NativeBaseObject);
			}
		}

		public static void				UnhookMessageErrorAllScript()
		{
			foreach (KeyValuePair<String, ScriptEditorInstance> kvp in m_RegisteredScriptEditors)
			{
				// Synchronous counterpart of _UnhookMessageError, applied to every registered
				// editor.
				kvp.Value.Script.InvokeDelegate("UnhookMessageError", kvp.Value.Script.NativeBaseObject);
			}
		}

		public void			CompileNewScript()
		{
			// Carriage returns are removed so the field always holds LF-only text, matching what
			// the constructor stored.
			string		text = CleanText(Text);
			string		cur = Script["Expression"].Value;
			// Only a changed value is written to the field; in both cases the dirty flag is
			// cleared afterwards.
			if (text != cur)
				Script["Expression"].Value = text;
			SetNeedsCompile(false);
		}

		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread, so the method re-posts
		/// itself to the UI thread before it reads or sets the pending flag.
		/// </summary>
		private void			_SendRefreshDisasQuery(object sender, ElapsedEventArgs e)
		{
			if (!DispatcherHelper.UIThread.CheckAccess())
			{
				DispatcherHelper.UIThread.BeginInvoke(new Action<object, ElapsedEventArgs>(_SendRefreshDisasQuery), sender, e);
				return;
			}
			// Sends at most one RefreshScriptTimings request; the flag stays set until
			// RefreshBuildReport or ParticleRefreshScriptTimings clears it.
			if (!_IsDisassRefreshPending)
			{
				_IsDisassRefreshPending = true;
				Script.AsyncInvokeDelegate("RefreshScriptTimings", Script.NativeBaseObject);
			}
		}

		protected ScriptEditorInstance(BaseEditor parentEditor, HHBaseObject script)
			: base(false, "ScriptEditor")
		{
			ParentEditor = parentEditor;
			this.DataContext = this;
			_IsDisassRefreshPending = false;
			// Must run before _Slider and _TextEditor are used, because they are created by the
			// XAML.
			InitializeComponent();
			_Slider.ValueChanged += OnValueChanged;
			Script = script;
			m_ReportListBytecode = new List<BytecodeData>();
			m_ReportListDisas = new List<DisasInstructionData>();
			m_ReportListExternals = new List<ExternalsData>();
			
			// Tooltip text for each opcode the bytecode view can show; codes missing here get the
			// fallback text in _BuildBytecodeInstructionTooltip.
			m_OpcodeToDescriptionMap = new Dictionary<string, string>();
			m_OpcodeToDescriptionMap.Add("LD",		"\"Load\"\nLoads a value from memory into a register.");
			m_OpcodeToDescriptionMap.Add("ST",		"\"Store\"\nStores a register to memory.");
			m_OpcodeToDescriptionMap.Add("CVT",		"\"Convert\"\nConverts a register to another type.");
			m_OpcodeToDescriptionMap.Add("VCT",		"\"Vector Construct\"\nConstructs a vector from 1 to 4 registers.\nCan construct from multiple source vectors or scalars.");
			m_OpcodeToDescriptionMap.Add("SWZ",		"\"Swizzle\"\nShuffles the elements of a vector register into another register.\nCan optionally insert the constants '0' or '1'.");
			m_OpcodeToDescriptionMap.Add("MOP",		"\"Math Operator\"\nImplements standard math operations like logical and bitwise ops, as well as compare ops...");
			m_OpcodeToDescriptionMap.Add("ADD",		"\"Add\"\nAdds two values together.");
			m_OpcodeToDescriptionMap.Add("SUB",		"\"Subtract\"\nSubstracts one value from another.");
			m_OpcodeToDescriptionMap.Add("MUL",		"\"Multiply\"\nMultiplies two values together.");
			m_OpcodeToDescriptionMap.Add("DIV",		"\"Divide\"\nDivides one value by another.");
			m_OpcodeToDescriptionMap.Add("MFN0",	"\"Math Function\"\nImplements builtin math functions like VRAND\nExpects no parameters.");
			m_OpcodeToDescriptionMap.Add("MFN1",	"\"Math Function\"\nImplements builtin math functions like FRAC, SIN, ABS, RSQRT, etc...\nExpects 1 parameter in a register.");
			m_OpcodeToDescriptionMap.Add("MFN2",	"\"Math Function\"\nImplements builtin math functions like MAX, STEP, DOT, RAND, etc...\nExpects 2 parameters in registers.");
			m_OpcodeToDescriptionMap.Add("MFN3",	"\"Math Function\"\nImplements builtin math functions like LERP, CLAMP, WITHIN...\nExpects 3 parameters in registers.");
			m_OpcodeToDescriptionMap.Add("SEL",		"\"Select\"\nSelects elements from two vectors\nbased on an input mask.");
			m_OpcodeToDescriptionMap.Add("JMP",		"\"Jump\"\nNon-conditional jump. Always jumps.");
			m_OpcodeToDescriptionMap.Add("CJMP",	"\"Conditional Jump\"\nJumps based on the value of a register\nthat stores a mask telling if it should jump or not.");
			m_OpcodeToDescriptionMap.Add("RET",		"\"Return\"\njumps to the end of the function.\nCan return a value to the calling function.");
			m_OpcodeToDescriptionMap.Add("PRLG",	"\"Function Prolog\"\nLoads the function arguments into registers.");
			m_OpcodeToDescriptionMap.Add("EPLG",	"\"Function Epilog\"\nCleans up stuff after the function execution.");
			m_OpcodeToDescriptionMap.Add("CALL",	"\"Call\"\nCalls another function\n(Either script or custom C++ function)");
			m_OpcodeToDescriptionMap.Add("LDSTR",	"\"Load String\"\nLoads a string constant into a register.");

			// Alt+Right completion, Ctrl+Enter apply, Ctrl+F3 search word under caret, Ctrl+D
			// quick search, F3 next, Shift+F3 previous, Ctrl+F search dialog.
			completionCommand.InputGestures.Add(new KeyGesture(Key.Right, ModifierKeys.Alt));
			applyCommand.InputGestures.Add(new KeyGesture(Key.Return, ModifierKeys.Control));
			searchCurrentWordCommand.InputGestures.Add(new KeyGesture(Key.F3, ModifierKeys.Control));
			focusQuickSearchCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));
			searchNextCommand.InputGestures.Add(new KeyGesture(Key.F3, ModifierKeys.None));
			searchPreviousCommand.InputGestures.Add(new KeyGesture(Key.F3, ModifierKeys.Shift));
			searchCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control));

			CompletionCommand = new CommandBinding(completionCommand);
			CloseCommand = new CommandBinding(ApplicationCommands.Close);
			SaveCommand = new CommandBinding(ApplicationCommands.Save);
			ApplyCommand = new CommandBinding(applyCommand);
			SearchCommand = new CommandBinding(searchCommand);
			SearchCurrentWordCommand = new CommandBinding(searchCurrentWordCommand);
			SearchNextCommand = new CommandBinding(searchNextCommand);
			SearchPreviousCommand = new CommandBinding(searchPreviousCommand);

			this.CommandBindings.Add(CompletionCommand);
			this.CommandBindings.Add(CloseCommand);
			this.CommandBindings.Add(SaveCommand);
			this.CommandBindings.Add(ApplyCommand);
			this.CommandBindings.Add(SearchCommand);
			this.CommandBindings.Add(SearchCurrentWordCommand);
			this.CommandBindings.Add(SearchNextCommand);
			this.CommandBindings.Add(SearchPreviousCommand);

			SearchCommand.Executed += OnSearchCommand;
			SearchCurrentWordCommand.Executed += OnSearchCurrentWordCommand;
			SearchNextCommand.Executed += OnSearchNextCommand;
			SearchPreviousCommand.Executed += OnSearchPreviousCommand;
			CompletionCommand.Executed += OnShowCompletionCommand;

			// Both events go to the same handler, so replacing the whole document and typing both
			// reset highlights and recompute the dirty flag.
			_TextEditor.DocumentChanged += OnDocumentChanged;
			_TextEditor.TextChanged += OnDocumentChanged;

			_TextEditor.TextArea.TextEntering += TextAreaTextEntering;
			_TextEditor.TextArea.TextEntered += TextAreaTextEntered;
			_TextEditor.TextArea.Caret.PositionChanged += TextAreaCaretPositionChanged;

			_TextEditor.TextArea.PreviewMouseMove += TextArea_PreviewMouseMove;
			_TextEditor.TextArea.PreviewMouseUp += TextArea_PreviewMouseUp;

			_TextEditor.TextArea.PreviewKeyDown += TextArea_PreviewKeyDown;
			_TextEditor.TextArea.PreviewKeyUp += TextArea_PreviewKeyUp;


			// Highlighting rules come from an XSHD file in the application's Editor folder; DTDs
			// are rejected while it is read.
			using (XmlTextReader reader = new XmlTextReader(HHTools.Utils.AppSettings.ApplicationDirectory + "/Editor/HH-Script.xshd"))
			{
				reader.DtdProcessing = DtdProcessing.Prohibit;
				XshdSyntaxDefinition xshd = HighlightingLoader.LoadXshd(reader);
				// and finally convert it to a highlighting definition

				IHighlightingDefinition definition = HighlightingLoader.Load(xshd, HighlightingManager.Instance);
				_TextEditor.SyntaxHighlighting = definition;
			}
			SetTitle(script.Name);

			lineRenderer = new LineHighlightRenderer(_TextEditor.TextArea.TextView);
			wordRenderer = new WordHighlightRenderer(_TextEditor.TextArea.TextView);
			wordRenderer.BackgroundBrush = new SolidColorBrush(Color.FromArgb(100, 120, 130, 200));

			//////////////////////////////////////////////
			// Hook search window
			//////////////////////////////////////////////
			m_Search = new SearchDialog(_TextEditor);

			//////////////////////////////////////////////
			// Put delegates
			//////////////////////////////////////////////
			script.DeathNotifiers += OnObjectDeath;

			HHBaseObjectField	expression = script["Expression"];
			// Field changes made outside this editor reach the text through UpdateScript.
			expression.Notifiers += UpdateScript;

			String	scriptVal = script["Expression"].Value as string;
			// The field is rewritten without CRs, so later comparisons between the editor text and
			// the field compare LF-only text.
			String nClean = CleanText(scriptVal);
			if (scriptVal != nClean)
				script["Expression"].Value = nClean;

			Text = nClean;
			OldScript = Text;
			
			// Forced to true first so SetNeedsCompile(false) sees a change and sets the icons and
			// raises PropertyChanged.
			NeedsCompile = true;
			SetNeedsCompile(false);

			ApplyCommand.Executed += (object obj, ExecutedRoutedEventArgs args)
			=>
			{
				CompileNewScript();
			};

			// Saving first pushes the text of every open editor of the same file into its field,
			// waits on each, then saves through the parent editor or directly on the file.
			SaveCommand.Executed += (object obj, ExecutedRoutedEventArgs args)
			=>
			{
				BuildAllScriptsFromFile(Script.File.Path);
				WaitBuildAllScriptsFromFile(Script.File);
				if (ParentEditor != null)
					ParentEditor.OnSave(obj, args);
				else
					Script.File.SaveFile();
			};

			// Yes saves the current text; No restores the opening text into the field and then
			// saves; Cancel leaves everything untouched.
			CloseCommand.Executed += (object obj, ExecutedRoutedEventArgs args)
				=>
			{			
				System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Apply changes ?", "Closing ...", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
				if (result == System.Windows.Forms.DialogResult.Yes)
					SaveCommand.Command.Execute(null);
				else if (result != System.Windows.Forms.DialogResult.Cancel)
				{
					Script["Expression"].Value = CleanText(OldScript);
					SaveCommand.Command.Execute(null);
				}
			};

			// Loading and unloading bracket the error hook and the refresh timer.
			this.Loaded += ScriptEditorInstance_Loaded;
			this.Unloaded += ScriptEditorInstance_Unloaded;

			m_RegisteredName = script.FullName;
			m_RegisteredScriptEditors.Add(m_RegisteredName, this);
		}

		private string			CleanText(string text)
		{			
			// Only '\r' is removed; a null text throws from string.Replace.
			return text.Replace("\r", "");
		}

		private bool			UpdateScript(object newVal)
		{
			// Copies the field into the editor only when they differ. Setting Text raises
			// TextChanged, and OnDocumentChanged then finds them equal and clears the dirty flag.
			if (Text != Script["Expression"].Value)
				Text = Script["Expression"].Value as string;
			return true;
		}

		public string LastErrorMessage { get; set; }

		/// <summary>
		/// Each Loaded creates and starts a new 1000 ms timer that feeds _SendRefreshDisasQuery.
		/// </summary>
		private void			_HookMessageError()
		{
			Script.AsyncInvokeDelegate("HookMessageError", Script.NativeBaseObject);

			_UpdateTimer = new System.Timers.Timer();
			_UpdateTimer.Interval = 1000;
			_UpdateTimer.Elapsed += _SendRefreshDisasQuery;
			_UpdateTimer.Start();
		}

		/// <summary>
		/// Relies on _HookMessageError having created the timer on Loaded.
		/// </summary>
		private void	_UnhookMessageError()
		{
			_UpdateTimer.Stop();

			Script.AsyncInvokeDelegate("UnhookMessageError", Script.NativeBaseObject);
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		private void	_BuildBytecodeInstructionTooltip(int byteOffset, string code, out string oHeader, out string oDesc, out string oDetails)
		{
			// The code is ':'-separated as opcode, type, cycles, size in bytes and source line;
			// fewer than five parts throw, and _RefreshBytecode's catch then empties the list.
			string[]	splits = code.Split(':');
			string		opcode = splits[0];
			oHeader = "Opcode : " + opcode;
			if (m_OpcodeToDescriptionMap.ContainsKey(opcode))
				oDesc = m_OpcodeToDescriptionMap[opcode];
			else
				oDesc = "ACHIEVEMENT UNLOCKED : UNKNOWN INSTRUCTION.\nPlease notify the PopcornFX Team about this! thanks!";
			// The byte offset is shown in hex, so offset 40 reads "0x28".
			oDetails = "Address  : 0x" + String.Format("{0:X}", byteOffset) + "\n";
			oDetails += "MetaType : " + splits[1] + "\n";
			oDetails += "Cycles   : " + splits[2] + "\n";
			oDetails += "Size     : " + splits[3] + " bytes\n";
			oDetails += "Line     : " + splits[4];
		}

		private void			_RefreshParsed(string parsed)
		{
			// An empty result keeps the previous text after a successful build and shows the
			// failure text otherwise.
			if (!String.IsNullOrEmpty(parsed))
			{
				_Parsed.Text = parsed;
			}
			else
			{
				if (!BuildSucceeded)
					_Parsed.Text = "BUILD FAILED.";
			}
		}

		/// <summary>
		/// Bytecode is space-separated byte tokens. A token starting with '"' is the first byte of
		/// an instruction: the quote split gives its tooltip code and then its byte text. Plain
		/// tokens are the following bytes and reuse the last tooltip.
		/// </summary>
		private void			_RefreshBytecode(string bytecode)
		{
			if (!String.IsNullOrEmpty(bytecode))
			{
				try
				{
					List<BytecodeByte>	newList = new List<BytecodeByte>();

					String[]	instructions = bytecode.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					int			totalByteCount = 0;
					int			currentByteCount = 0;
					string		curHeader = null;
					string		curDesc = null;
					string		curDetails = null;
					foreach (String instr in instructions)
					{
						String code = "??";
						bool active = false;

						if (!String.IsNullOrEmpty(instr))
						{
							if (instr.StartsWith("\""))
							{
								String[]	splits = instr.Split(new char[] { '"' }, StringSplitOptions.RemoveEmptyEntries);
								active = true;
								code = splits[1];
								_BuildBytecodeInstructionTooltip(totalByteCount + currentByteCount, splits[0], out curHeader, out curDesc, out curDetails);
							}
							else
							{
								code = instr;
							}
						}

						// The byte's address is the row start plus its index in the row.
						newList.Add(new BytecodeByte(totalByteCount + currentByteCount, code, active, curHeader, curDesc, curDetails));
						currentByteCount++;
						// Rows hold 32 bytes. For 70 bytes, rows start at 0, 32 and 64, the last
						// holding 6, and the header reads "Bytecode size: 70 bytes".
						if (currentByteCount == 32)
						{
							m_ReportListBytecode.Add(new BytecodeData(totalByteCount, new List<BytecodeByte>(newList)));
							totalByteCount += currentByteCount;
							currentByteCount = 0;
							newList.Clear();
						}
					}
					if (newList.Count != 0)
					{
						m_ReportListBytecode.Add(new BytecodeData(totalByteCount, new List<BytecodeByte>(newList)));
					}
					// After the loop, currentByteCount holds the size of the partial last row, so
					// it is added here.
					totalByteCount += currentByteCount;
					m_ReportListBytecodeHeader = "Bytecode size: " + totalByteCount + " bytes";
				}
				catch
				{
					// Any malformed token empties the whole list, while the header keeps its
					// previous value.
					m_ReportListBytecode.Clear();
				}
			}
			else
			{
				// The lists were cleared by RefreshBuildReport; empty bytecode from a successful
				// build leaves both list and header as they are.
				if (!BuildSucceeded)
				{
					m_ReportListBytecodeHeader = "BUILD FAILED";
					m_ReportListBytecode.Clear();
				}
			}

			OnPropertyChanged("m_ReportListBytecode");
			OnPropertyChanged("m_ReportListBytecodeHeader");
			_ReportBytecode.Items.Refresh();
		}

		private void			_RefreshDisassembly(string disassembly)
		{
			if (BuildSucceeded)
			{
				if (!String.IsNullOrEmpty(disassembly))
				{
					try
					{
						// Each non-empty line becomes one row; rows are appended because callers
						// clear the list first.
						String[]	instructions = disassembly.Split(new char[] { '\n' });

						int			totalCycles = 0;
						foreach (String instr in instructions)
						{
							if (!String.IsNullOrEmpty(instr))
							{
								DisasInstructionData idi = new DisasInstructionData(instr);

								m_ReportListDisas.Add(idi);
								totalCycles += idi.CyclesInt;
							}
						}
						// The instruction count is the length of the split array, so it includes
						// empty pieces that produced no row.
						m_ReportListDisasHeader = "Disassembly: " + instructions.Count() + " instructions, ";
						// Cycles are summed in tenths: a total of 47 prints as "4.7".
						m_ReportListDisasHeader += (totalCycles / 10) + "." + (totalCycles % 10) + " CPU cycles/particle";
					}
					catch
					{
						// Rows added before the failure stay; this row uses the same text format
						// as a normal one.
						m_ReportListDisas.Add(new DisasInstructionData("500@0-0: [_]INTERNAL ERROR DURING DISASSEMBLY"));
					}
				}
			}
			else
			{
				m_ReportListDisasHeader = "BUILD FAILED";
				m_ReportListDisas.Add(new DisasInstructionData("500@0-0: [_]BUILD FAILED"));
			}
			OnPropertyChanged("m_ReportListDisas");
			OnPropertyChanged("m_ReportListDisasHeader");
			_ReportDisas.Items.Refresh();
		}

		private void			_RefreshLineTimings(string sourceTimings, string buildMessages)
		{
			// the parsed script may not be the same as the source
			// script (there could be new constant elements)... so DON'T refresh the timings.
			if (NeedsCompile)
				return;

			List<float>	costs = new List<float>();
			if (BuildSucceeded)
			{
				if (!String.IsNullOrEmpty(sourceTimings))
				{
					String[]	instrTimings = sourceTimings.Split(new char[] { '\n' });
					foreach (String instrTiming in instrTimings)
					{
						// Each line holds an integer count of tenths: "35" becomes 3.5, and an
						// empty line becomes 0.
						float	val = !String.IsNullOrEmpty(instrTiming) ? Int32.Parse(instrTiming) * 0.1f : 0.0f;
						costs.Add(val);
					}
				}
			}
			else
			{
				if (!String.IsNullOrEmpty(buildMessages))
				{
					String[]	msgs = buildMessages.Split(new char[] { '\n' });
					foreach (String msg in msgs)
					{
						// Finds the "L_<n>:" line tag. The loop skips colons before "L_", such as
						// the one after "Error". For "Error: x L_12: y", num is "12", so val is 11
						// and costs[11] becomes -1.
						int	linePos = msg.IndexOf("L_");
						int enPos = msg.IndexOf(':');
						while (enPos < linePos && enPos != -1)
						{
							enPos = msg.IndexOf(':', enPos + 1);
						}
						if (linePos >= 0 && enPos > linePos)
						{
							string	num = msg.Substring(linePos + 2, enPos - linePos - 2);
							int	val = Int32.Parse(num) - 1;

							// Pads with zeros so index val exists; zero-cost lines get no
							// highlight in ViewPerformance.
							while (costs.Count <= val)
								costs.Add(0.0f);
							if (msg.StartsWith("Error:"))
								costs[val] = -1;
							else if (msg.StartsWith("Warning:"))
								costs[val] = -2;
							else
								costs[val] = -3;
						}
					}
				}
			}
			// Any exception while highlighting is swallowed, so the build report still completes.
			if (costs.Count != 0)
			{
				try
				{
					ViewPerformance(costs);
				}
				catch
				{
				}
			}
		}

		private void			_RefreshExternals(string externals)
		{
			if (BuildSucceeded)
			{
				if (!String.IsNullOrEmpty(externals))
				{
					try
					{
						// Each non-empty line becomes one ExternalsData row. A parse failure adds
						// a "-2:" error row, and the inner catch keeps even that from throwing.
						String[]	extns = externals.Split(new char[] { '\n' });

						foreach (string extn in extns)
						{
							if (!string.IsNullOrEmpty(extn))
							{
								m_ReportListExternals.Add(new ExternalsData(extn));
							}
						}
					}
					catch
					{
						try
						{
							m_ReportListExternals.Add(new ExternalsData("-2:INTERNAL ERROR"));
						}
						catch
						{
						}
					}
				}
			}
			else
			{
				m_ReportListExternals.Add(new ExternalsData("-2:BUILD FAILED"));
			}
			OnPropertyChanged("m_ReportListExternals");
			_ReportExternals.Items.Refresh();
		}

		private void			_ExplodeDisassemblyReport(string report, out string outDisassembly, out string outBytecode, out string outSourceTimings)
		{
			// The report is the disassembly, then "BYTECODE:\n" and the bytecode, then
			// "SOURCETIMINGS:\n" and the timings. A missing marker leaves every later output null.
			outDisassembly = null;
			outBytecode = null;
			outSourceTimings = null;

			if (!String.IsNullOrEmpty(report))
			{
				String[]	splits = report.Split(new String[]{"BYTECODE:\n"}, StringSplitOptions.None);
				if (splits.Length > 0)
				{
					outDisassembly = splits[0];
					if (splits.Length > 1)
					{
						outBytecode = splits[1];

						string[]	bytecodeDisas = outBytecode.Split(new String[] { "SOURCETIMINGS:\n" }, StringSplitOptions.None);
						if (bytecodeDisas.Length > 0)
						{
							outBytecode = bytecodeDisas[0];
							if (bytecodeDisas.Length > 1)
							{
								outSourceTimings = bytecodeDisas[1];
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Set from the build result: 0 or less is failure, 1 is success, and above 1 is success in
		/// interactive mode.
		/// </summary>
		public bool BuildSucceeded;
		public bool IsInteractiveMode;
		/// <summary>
		/// Constant spans from the last interactive build, used by the Ctrl highlight and the
		/// right-click slider.
		/// </summary>
		private List<SSourceSpanProperties> 	m_ConstantNodes = new List<SSourceSpanProperties>();

		/// <summary>
		/// Applies a full build result. The lists are cleared before the parts refill them, and
		/// line timings run last because they depend on BuildSucceeded and NeedsCompile.
		/// </summary>
		public void			RefreshBuildReport(string buildMessages,
											   float budget,
											   string parsed,
											   string report,
											   string externals,
											   int outResult,
											   int nConstants,
											   IntPtr constantsPtr)
		{
			BuildSucceeded = (outResult > 0);
			IsInteractiveMode = (outResult > 1);

			m_ConstantNodes.Clear();
			_Budget.Budget = budget;
			_Budget.Refresh();

			_ErrorStream.Text = buildMessages;

			m_ReportListBytecode.Clear();
			m_ReportListDisas.Clear();
			m_ReportListExternals.Clear();

			string		disas = null;
			string		bytecode = null;
			string		sourceTimings = null;
			_ExplodeDisassemblyReport(report, out disas, out bytecode, out sourceTimings);

			_RefreshParsed(parsed);
			_RefreshBytecode(bytecode);
			_RefreshDisassembly(disas);
			_RefreshExternals(externals);
			_RefreshLineTimings(sourceTimings, buildMessages);

			if (BuildSucceeded)
			{
				_LastErrorMessage.Foreground = new SolidColorBrush(Colors.Green);
				_LastErrorMessage.Text = "Build successful! ";
				HHTools.Utils.HHImage.SetKey(_Icon, "Yes");
			}
			else
			{
				_LastErrorMessage.Foreground = new SolidColorBrush(Colors.Red);
				_LastErrorMessage.Text = "Build failed! ";
				HHTools.Utils.HHImage.SetKey(_Icon, "Error");
			}

			if (IsInteractiveMode)
			{
				for (int i = 0; i < nConstants; ++i)
				{
					// Reads nConstants consecutive structures from native memory, advancing the
					// pointer by each one's marshalled size. The memory is only read here and is
					// not freed.
					SSourceSpanProperties csp = (SSourceSpanProperties)Marshal.PtrToStructure(constantsPtr, typeof(SSourceSpanProperties));
					m_ConstantNodes.Add(csp);
					constantsPtr += Marshal.SizeOf(csp);
				}
			}

			if (!string.IsNullOrEmpty(buildMessages))
			{
				List<string>	imessages = buildMessages.Split(new char[] { '\n' }).ToList();
				// On success the status line gets the last message appended; on failure it gets
				// the first.
				if (imessages.Count > 0)
				{
					if (BuildSucceeded)
						_LastErrorMessage.Text += imessages.Last();
					else
						_LastErrorMessage.Text += imessages.First();
				}
			}

			// Clears the pending flag so the next timer tick may send another timings request.
			_IsDisassRefreshPending = false;
		}

		/// <summary>
		/// Timings-only refresh: disassembly and line costs are updated, while bytecode, externals
		/// and messages stay. With null messages, a failed build marks no lines.
		/// </summary>
		public void			ParticleRefreshScriptTimings(string report)
		{
			m_ReportListDisas.Clear();
			string		disas = null;
			string		bytecode = null;
			string		sourceTimings = null;
			_ExplodeDisassemblyReport(report, out disas, out bytecode, out sourceTimings);
			_RefreshDisassembly(disas);
			_RefreshLineTimings(sourceTimings, null);

			_IsDisassRefreshPending = false;
		}

		private void ScriptEditorInstance_Loaded(object sender, RoutedEventArgs e)
		{
			_HookMessageError();
		}

		private void ScriptEditorInstance_Unloaded(object sender, RoutedEventArgs e)
		{
			_UnhookMessageError();
		}

		public int LineCount
		{
			get { return _TextEditor.LineCount; }
		}

		public SearchDialog m_Search { get; set; }

		public bool NeedsCompile { get; set; }

		private void SetNeedsCompile(bool needsCompile)
		{
			// Acts only on a real change, swapping both compile icons between "Compile" and
			// "CompileOff".
			if (NeedsCompile != needsCompile)
			{
				NeedsCompile = needsCompile;
				OnPropertyChanged("NeedsCompile");
				String key = needsCompile ? "Compile" : "CompileOff";
				HHTools.Utils.HHImage.SetKey(_CompileIcon, key);
				HHTools.Utils.HHImage.SetKey(_CompileIconMenu, key);
			}
		}

		private void OnDocumentChanged(object sender, EventArgs e)
		{
			// Line costs and constant marks refer to old positions, so they are dropped; search
			// matches are recomputed instead.
			lineRenderer.SetHighlight(null);
			wordRenderer.SetHighlight(null);
			m_Search.HightLightAllOccurrences();
			
			string	text = Text;
			string cur = Script["Expression"].Value;
			// The document is dirty whenever its text differs from the field's value.
			SetNeedsCompile(text != cur);
		}

		private int m_DocumentOffset = 0;
		private SSourceSpanProperties m_CurrentEditingNode;
		private bool	m_EditingConstant = false;

		public void			OnSearchCurrentWordCommand(object sender, ExecutedRoutedEventArgs e)
		{
			DocumentLine line = _TextEditor.Document.GetLineByOffset(_TextEditor.CaretOffset);
			VisualLine visualLine = _TextEditor.TextArea.TextView.GetOrConstructVisualLine(line);
			if (visualLine != null)
			{
				// The visual column depends on the indentation settings; we don't want that.
				// So instead, we'll determine the column by looking up a visual line start
				// relative to the line start.
				int vc = _TextEditor.CaretOffset - visualLine.StartOffset;
				// start and end are columns relative to the line start. Both must be above zero,
				// so a word beginning at column 0, or a missing boundary (-1), triggers no search.
				int start = visualLine.GetNextCaretPosition(vc, System.Windows.Documents.LogicalDirection.Backward, CaretPositioningMode.WordStart);
				int end = visualLine.GetNextCaretPosition(vc, System.Windows.Documents.LogicalDirection.Forward, CaretPositioningMode.WordBorder);
				if (end > 0 && start > 0)
				{
					m_Search.SearchWhat = _TextEditor.Document.GetText(visualLine.StartOffset + start, end - start);
					m_Search.Find();
				}
			}
		}

		public void			OnSearchCommand(object sender, ExecutedRoutedEventArgs e)
		{
			m_Search.Show();
		}

		public void			OnSearchNextCommand(object sender, ExecutedRoutedEventArgs e)
		{
			m_Search.Find();
		}

		public void			OnSearchPreviousCommand(object sender, ExecutedRoutedEventArgs e)
		{
			m_Search.FindPrevious();
		}

		public void OnShowCompletion()
		{
			// Each call builds a new window; its Closed handler resets the field so
			// TextAreaTextEntering stops forwarding Tab.
			m_CompletionWindow = new ScriptCompletionWindow(_TextEditor.TextArea);
			IList<ICompletionData> data = m_CompletionWindow.CompletionList.CompletionData;
			data.Clear();
			// Offers the words already written in the script.
			foreach (string word in System.Text.RegularExpressions.Regex.Matches(Text, @"\b[A-Za-z_]\w+\b").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value).Distinct().OrderBy(w => w))
				data.Add(new ScriptCompletionData(word, null));
			m_CompletionWindow.Show();
			m_CompletionWindow.Closed += delegate
			{
				m_CompletionWindow = null;
			};
		}

		public void OnShowCompletionCommand(object sender, ExecutedRoutedEventArgs e)
		{
			OnShowCompletion();
		}

		/// <summary>
		/// Costs index lines from zero. The mean is taken over lines that have a cost, and the
		/// color scale is max(200, mean*20). For costs 3.5, 0, 6.5, the mean is 3.33, the scale is
		/// 200, and the first line gets n=0.0175. Negative markers lower the mean.
		/// </summary>
		public void ViewPerformance(List<float> costs)
		{
			List<LineHighlightDesc>	linesHighlight = new List<LineHighlightDesc>();

			// calc avg
			float	totalCost = 0;
			float	maxCost = 0;
			float	count = 0;
			for (int i = 0; i < _TextEditor.LineCount; ++i)
			{
				if (i < costs.Count)
				{
					float	val = costs[i];
					totalCost += val;
					maxCost = Math.Max(maxCost, val);
					count++;
				}
			}
			if (count != 0) totalCost /= count;
			float	avgCost = Math.Max(200.0f, totalCost * 20);

			for (int i = 0; i < _TextEditor.LineCount; ++i)
			{
				// Document line numbers start at 1, hence i + 1.
				var line = _TextEditor.Document.GetLineByNumber(i + 1);
				float	curCost = (i < costs.Count) ? costs[i] : 0.0f;
				// Lines with zero cost, or without a cost entry, are left unhighlighted.
				if (curCost != 0)
				{
					Color color = GetHeatmapColorFromCost(curCost, avgCost);
					LineHighlightDesc	lhd = new LineHighlightDesc(line);
					lhd.BackgroundBrush = new SolidColorBrush(color);
					// Frozen brushes and pens cost less to render and can be shared across
					// renders.
					lhd.BackgroundBrush.Freeze();
					lhd.BorderPen = new Pen(Brushes.Red, 0.0);
					lhd.BorderPen.Freeze();
					linesHighlight.Add(lhd);
				}
			}
			lineRenderer.SetHighlight(linesHighlight);
		}

		public string FullPath
		{
			get
			{
				return Script.FullName;
			}
		}

		public string Text
		{
			get
			{
				return _TextEditor.Text;
			}

			set
			{
				_TextEditor.Text = value;
			}
		}

		private void OnSaved(object sender, EventArgs e)
		{
			SaveCommand.Command.Execute(this);
		}

		private void OnObjectDeath()
		{
			OnClosed();
		}

		/// <summary>
		/// Also called from the script's death notifier. It unregisters the editor from both
		/// registries and detaches the renderers, and unhooks errors only while the script is
		/// neither destroyed nor being destroyed.
		/// </summary>
		public override void			OnClosed()
		{
			_Closed = true;
			m_RegisteredScriptEditors.Remove(m_RegisteredName);

			_TextEditor.TextArea.TextView.BackgroundRenderers.Remove(lineRenderer);
			_TextEditor.TextArea.TextView.BackgroundRenderers.Remove(wordRenderer);

			lock (ScriptEditor.Instance)
			{
				ScriptEditor.Instance.m_RegisteredScripInstances.Remove(Script);

				// The dynamic call resolves UnhookMessageError on the script object at run time.
				dynamic o = Script;

				if (!Script.IsDestroyed && !Script.IsDestroying)
					o.UnhookMessageError(Script.NativeBaseObject);
			}
		}


		private void TextAreaTextEntering(object sender, TextCompositionEventArgs e)
		{
			// While completion is open, Tab inserts the selected entry.
			if (e.Text.Length > 0 && m_CompletionWindow != null)
			{
				if (e.Text[0] == '\t')
					m_CompletionWindow.CompletionList.RequestInsertion(e);
			}
		}

		private void TextAreaTextEntered(object sender, TextCompositionEventArgs e)
		{
		}

		private void TextArea_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			// Releasing Left Ctrl clears the constant highlights.
			if (e.Key == Key.LeftCtrl)
			{
				List<WordHighlightDesc>	wordsHighlight = new List<WordHighlightDesc>();
				wordRenderer.SetHighlight(wordsHighlight);
			}
		}

		private void TextArea_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Holding Left Ctrl highlights every constant span from the last interactive build.
			if (e.Key == Key.LeftCtrl)
			{
				List<WordHighlightDesc>	wordsHighlight = new List<WordHighlightDesc>();
				foreach (SSourceSpanProperties node in m_ConstantNodes)
				{
					wordsHighlight.Add(new WordHighlightDesc((int)node.StartOffset, (int)node.Span));
				}
				wordRenderer.SetHighlight(wordsHighlight);
			}
		}

		private void TextAreaCaretPositionChanged(object sender, EventArgs e)
		{
		}


		private void TextArea_PreviewMouseMove(object sender, MouseEventArgs e)
		{

		}

		private void TextArea_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			// Right-click opens the value slider only in interactive mode.
			if (IsInteractiveMode && e.ChangedButton == MouseButton.Right)
			{
				Point	mousePos = e.GetPosition(_TextEditor.TextArea.TextView);
				// Scroll offsets are added so the point maps into document coordinates.
				m_DocumentOffset = _TextEditor.TextArea.TextView.GetDocumentPositionOffset(new Point(mousePos.X + _TextEditor.TextArea.TextView.HorizontalOffset, mousePos.Y + _TextEditor.TextArea.TextView.VerticalOffset));

				IntPtr	ptr = Marshal.AllocHGlobal(Marshal.SizeOf(m_CurrentEditingNode));
				Marshal.StructureToPtr(m_CurrentEditingNode, ptr, true);

				m_EditingConstant = false;
				foreach (SSourceSpanProperties node in m_ConstantNodes)
				{
					// The range includes the offset just past the constant's last character, and
					// the first matching span wins.
					if (m_DocumentOffset >= node.StartOffset && m_DocumentOffset <= node.StartOffset + node.Span)
					{
						m_CurrentEditingNode = node;
						m_EditingConstant = true;
						break;
					}
				}
				if (m_EditingConstant)
				{
					if (Convert.ToBoolean(m_CurrentEditingNode.IsIntType))
					{
						// The second argument is 1 + |value|*2 for ints and 1 + |value|*0.5 for
						// floats: 5 gives 11, and 2.0 gives 2.0.
						_Slider.SetValues(m_CurrentEditingNode.ValueInt, 1.0f + Math.Abs(m_CurrentEditingNode.ValueInt) * 2);
					}
					else
					{
						_Slider.SetValues(m_CurrentEditingNode.ValueFloat, 1.0f + Math.Abs(m_CurrentEditingNode.ValueFloat) * 0.5f);
					}
					_PopupSlider.Placement = PlacementMode.Mouse;
					_PopupSlider.HorizontalOffset = -40;
					_PopupSlider.StaysOpen = false;
					_PopupSlider.IsOpen = true;
				}

				Marshal.FreeHGlobal(ptr);
			}
		}

		/// <summary>
		/// Each slider move replaces the span's text and sets Span to the new text's length, so the
		/// next move replaces exactly that text. The cleaned text is then written straight into the
		/// field.
		/// </summary>
		private void		OnValueChanged(object sender, RoutedPropertyChangedEventArgs<float> e)
		{
			if (m_EditingConstant)
			{
				if (Convert.ToBoolean(m_CurrentEditingNode.IsIntType))
				{
					int	val = Convert.ToInt32(e.NewValue);
					String textVal = Convert.ToString(val);

					_TextEditor.TextArea.Document.Replace((int)m_CurrentEditingNode.StartOffset, (int)m_CurrentEditingNode.Span, textVal, OffsetChangeMappingType.RemoveAndInsert);
					m_CurrentEditingNode.Span = (uint)textVal.Length;
				}
				else
				{
					float	val = Convert.ToSingle(e.NewValue);
					// Floats print with at most three decimals, so 1.23456 becomes "1.235".
					String textVal = String.Format("{0:0.###}", val);

					_TextEditor.TextArea.Document.Replace((int)m_CurrentEditingNode.StartOffset, (int)m_CurrentEditingNode.Span, textVal, OffsetChangeMappingType.RemoveAndInsert);
					m_CurrentEditingNode.Span = (uint)textVal.Length;
				}

				String text = CleanText(Text);
				Script["Expression"].Value = text;
			}
		}


		private void OnCompile(object sender, RoutedEventArgs e)
		{
			CompileNewScript();
		}

		private void OnInsertNewColorRGB(object sender, RoutedEventArgs e)
		{
			// The color starts as white and, once confirmed, is inserted at the caret as text such
			// as "float3(1, 0.5, 0.25)", with components formatted to at most three decimals.
			ColorPickerDialog	cPDialog = new ColorPickerDialog();
			HHBaseObjectVector<float>	initial = new HHBaseObjectVector<float>();
			for (int i = 0; i < 3; ++i)
				initial.Add(1.0f);
			cPDialog._ColorPicker.Dimension = 3;
			cPDialog._ColorPicker.Value = new FColor(initial);
			if (cPDialog.ShowDialog() == true)
			{
				String	toInsert = "float3(";
				toInsert += String.Format("{0:0.###}", cPDialog._ColorPicker.Value.R);
				toInsert += ", ";
				toInsert += String.Format("{0:0.###}", cPDialog._ColorPicker.Value.G);
				toInsert += ", ";
				toInsert += String.Format("{0:0.###}", cPDialog._ColorPicker.Value.B);
				toInsert += ")";

				_TextEditor.TextArea.Document.Replace(_TextEditor.CaretOffset, 0, toInsert, OffsetChangeMappingType.RemoveAndInsert);
			}
		}

		private void OnInsertNewColorRGBA(object sender, RoutedEventArgs e)
		{
			// Same as the RGB variant, with a fourth alpha component and "float4(" text.
			ColorPickerDialog cPDialog = new ColorPickerDialog();
			HHBaseObjectVector<float>	initial = new HHBaseObjectVector<float>();
			for (int i = 0; i < 4; ++i)
				initial.Add(1.0f);
			cPDialog._ColorPicker.Dimension = 4;
			cPDialog._ColorPicker.Value = new FColor(initial);
			if (cPDialog.ShowDialog() == true)
			{
				DocumentLine curLine = _TextEditor.Document.GetLineByOffset(_TextEditor.CaretOffset);

				String	toInsert = "float4(";
				toInsert += String.Format("{0:0.###}", cPDialog._ColorPicker.Value.R);
				toInsert += ", ";
				toInsert += String.Format("{0:0.###}", cPDialog._ColorPicker.Value.G);
				toInsert += ", ";
				toInsert += String.Format("{0:0.###}", cPDialog._ColorPicker.Value.B);
				toInsert += ", ";
				toInsert += String.Format("{0:0.###}", cPDialog._ColorPicker.Value.A);
				toInsert += ")";

				_TextEditor.TextArea.Document.Replace(_TextEditor.CaretOffset, 0, toInsert, OffsetChangeMappingType.RemoveAndInsert);
			}
		}
	}
}
