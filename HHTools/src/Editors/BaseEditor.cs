/*
 * Routes viewport toolbar and command input to the native editor: string setters and routed
 * command handlers write into dynamic fields of NativeEditor or into module config entries in
 * ModuleConfigManager. Resolution handling is a two-step flow: OnSetResolution stores parsed
 * width, height and aspect ratio in the native window fields, then OnClientSizeChanged reads them
 * back and fits them to the border container before calling SetResolution. Container resizes reach
 * the same computation through _SizeChanged. Frame limiting keeps a current name in
 * FrameLimiterName and writes the matching MaxFPS value, while the cycle commands step MaxFPS from
 * that name and then call RefreshFrameLimiter.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HHActions;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Highlighting;
using HHTools.BaseObjects;
using HHTools.Preferences;
using HHTools.Properties;
using HHTools.Utils;

namespace HHTools.Editors
{
    public partial class BaseEditor : DockableEditor, IResourceEditor
    {
        // Setters / Listeners

        protected void OnGenericGTTSetFromString( string value , dynamic field )
        {
            // The index counts positions in GTTValues, so Value receives the position of the first
            // entry equal to value; with duplicates the earliest wins, and with no match Value is
            // left untouched.
            int index = 0;
            foreach(var kv in field.GTTValues)
            {
                if(kv == value)
                {
                    field.Value = index;
                    break;
                }
                ++index;
            }
        }

        public void OnSetRenderMode(string mode)
        {
            this.OnGenericGTTSetFromString(mode, this.NativeEditor["RenderFillMode"]);
        }

        public string FrameLimiterName
        {
            get;
            set;
        }

        public void OnSetFrameLimiter(string frameLimiter)
        {
            // The change notification is raised only when the name actually differs, so
            // re-selecting the current limiter does not notify bindings.
            if (this.FrameLimiterName != frameLimiter)
            {
                this.FrameLimiterName = frameLimiter;
                this.OnPropertyChanged("FrameLimiterName");
            }

            // The Infinity name maps to 0, and any unrecognised name also falls through to 0.
            float frameLimiterValue = 0.0f;

            if (frameLimiter == "FrameLimiter_Infinity")
                frameLimiterValue = 0.0f;
            else if (frameLimiter == "FrameLimiter_60")
                frameLimiterValue = 60.0f;
            else if (frameLimiter == "FrameLimiter_30")
                frameLimiterValue = 30.0f;
            else if (frameLimiter == "FrameLimiter_15")
                frameLimiterValue = 15.0f;

            // MaxFPS is written only when it differs, so repeating a selection leaves the config
            // entry alone.
            if(ModuleConfigManager.ModulesConfig["Core"]["MaxFPS"].Value != frameLimiterValue )
                ModuleConfigManager.ModulesConfig["Core"]["MaxFPS"].Value = frameLimiterValue;

        }


        public void OnClientSizeChanged()
        {
            // These three fields are written by OnSetResolution; a value of -1 in any of them
            // means it was not specified.
            dynamic window = NativeEditor;
            float aspectRatio = window["AspectRatio"].Value;
            float heightResolution = window["HeightResolution"].Value;
            float widthResolution = window["WidthResolution"].Value;

            float uiWidth = (float)m_BorderContainer.ActualWidth;
            float uiHeight = (float)m_BorderContainer.ActualHeight;

            Size containerSize = new Size(uiWidth, uiHeight);

            // Default
            if ( aspectRatio < 0.0f)
            {
                this.SetResolution(containerSize);
                return;
            }

            // Case 1) We have specified a pixel resolution
            if ((widthResolution > 0.0f && widthResolution < uiWidth)
                && (heightResolution > 0.0f && heightResolution < uiHeight))
            {
                containerSize.Width = widthResolution;
                containerSize.Height = heightResolution;
            }
            // Case 2) We have specified an aspect ratio, we should keep ratio inside of the container
            else if( aspectRatio > 0.0f )
            {
                // Fits the ratio inside the container. At ratio 1.778 (16:9) in an 800x600
                // container, 1.778*600 = 1067 > 800, so the height becomes 800/1.778 = 450. In a
                // 1000x400 container, 711 < 1000, so the width becomes 711 and the height stays
                // 400.
                if ( (aspectRatio * uiHeight) > uiWidth)
                {
                    containerSize.Height = uiWidth/aspectRatio;    
                }
                else
                {
                    containerSize.Width = uiHeight * aspectRatio;
                }
            }

            // Failsafe clamp resolution
            if(containerSize.Width <= 1.0)
                containerSize.Width = 1.0;

            if (containerSize.Height <= 1.0)
                containerSize.Height = 1.0;

            SetResolution(containerSize);
        }

        private void _SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Recomputes the viewport from the stored resolution fields every time the container
            // changes size.
            this.OnClientSizeChanged();
        }

        //! Parses "WIDTH:HEIGHT" using regex, converting resolutions to fraction...
        //! will set native params with the fraction.
        //! if data is "Default", will set -1.
        public void OnSetResolution(string data)
        {
            float widthResolution = -1;
            float heightResolution = -1;
            float aspectRatio = -1;
            // With Multiline, the $ anchors the match at the end of any line. "1920x1080" yields a
            // pixel size of 1920 by 1080 with ratio 1.778, while "16:9" yields ratio 1.778 and
            // leaves both pixel fields at -1.
            var regex = new System.Text.RegularExpressions.Regex(@"(?<width>[0-9]+)(?<separator>[:xX])(?<height>[0-9]+)$", System.Text.RegularExpressions.RegexOptions.Multiline);
            var match = regex.Match(data);
            // Any string without a match, not just "Default", resets all three fields to -1 and
            // stores this name.
            String finalName = "Default";
            if (match.Success)
            {
                int width = int.Parse(match.Groups["width"].Value);
                int height = int.Parse(match.Groups["height"].Value);
                aspectRatio = (float)width / (float)height;

                // Not a ratio: pixel resolution
                if ( match.Groups["separator"].Value != ":" )
                {
                    heightResolution = height;
                    widthResolution = width;
                }
                
                // The full input string is stored as the name, not only the matched portion.
                finalName = data;
            }

            dynamic window = NativeEditor;
            window["ResolutionName"].Value = finalName;
            window["AspectRatio"].Value = aspectRatio;
            window["HeightResolution"].Value = heightResolution;
            window["WidthResolution"].Value = widthResolution;

            // Applies the new fields right away rather than waiting for the next resize.
            this.OnClientSizeChanged();
        }

        //! Fires when someone changes the time speed via the UI
        public void OnSetTimeSpeed(string timeSpeed)
        {
            // Convert.ChangeType parses using the current culture and throws if the text is not a
            // number.
            float val = (float)Convert.ChangeType(timeSpeed, typeof(float));
            NativeEditor["TimeScale"].Value = val;
        }

        //! Fires when user changes the master volume via UI.
        public void OnSetMasterVolume(string volume)
        {            
            // The volume string is parsed the same way as the time speed and written straight into
            // the audio config.
            ModuleConfigManager.ModulesConfig["Audio"]["Volume_Master"].Value = (float)Convert.ChangeType(volume, typeof(float));
        }

        //! Sets experience editor playback mode to "once" "Repeat"
        public void OnSetPlaybackMode(string mode)
        {
            this.OnGenericGTTSetFromString(mode, this.NativeEditor["PlaybackMode"]);
        }

        //! Sets experience editor selection mode to node or component
        public void OnSetSelectionMode(string mode)
        {
            this.OnGenericGTTSetFromString(mode, this.NativeEditor["SelectionMode"]);
        }

        //! Action Commands

        protected void OnShowProjectSettingsUI()
        {
            AdvancedProjectSettings.Instance.PopDisabled(Editor.m_ProjectSettings);
        }

        // UI Evt 
        private void OnShowProjectSettings()
        {
            // BeginInvoke queues the dialog on the UI dispatcher and returns without waiting for
            // it to open.
            DispatcherHelper.UIThread.BeginInvoke(new Action(OnShowProjectSettingsUI));
        }

        // UI Evt 
        protected void OnShowPerfSettingsUI()
        {
            PerfSettings.Instance.Pop();
        }

        private void OnShowPerfSettings()
        {
            DispatcherHelper.UIThread.BeginInvoke(new Action(OnShowPerfSettingsUI));
        }

        // UI Evt 
        protected void OnShowGlobalPreferencesUI()
        {
            Preferences.Preferences.Instance.Pop();
        }

        private void OnShowGlobalPreferences()
        {
            DispatcherHelper.UIThread.BeginInvoke(new Action(OnShowGlobalPreferencesUI));
        }

        public virtual void OnUndo()
        {            
            // The undo runs inside a Scope whose disposal is guaranteed by using, even if Undo
            // throws.
            using (new Scope())
                this.ActionManager.Undo();            
        }

        public virtual void OnRedo()
        {    
            using (new Scope())        
                this.ActionManager.Redo();            
        }

        /// <summary>
        /// The routed-command overloads forward to the virtual versions, so subclass overrides
        /// apply to both entry points.
        /// </summary>
        public void OnUndo(object s, ExecutedRoutedEventArgs e)
        {
            this.OnUndo();
        }

        public void OnRedo(object s, ExecutedRoutedEventArgs e)
        {
            this.OnRedo();
        }

        public void OnSetTimeControlValue(object s, ExecutedRoutedEventArgs e)
        {
        }            

        public void OnCreateThumbnail(object s, ExecutedRoutedEventArgs e)
        {
            // Each handler of this kind flips a boolean native field, so a second invocation
            // reverses the first.
            dynamic clip = NativeEditor["CaptureThumbnail"];
            clip.Value = ! clip.Value;
        }

        public void OnCaptureViewCoordinates(object s, ExecutedRoutedEventArgs e)
        {
            dynamic viewCoordinates = NativeEditor["CaptureViewCoordinates"];
            viewCoordinates.Value = !viewCoordinates.Value;
        }

        public void OnChangeGrabInput(object s, ExecutedRoutedEventArgs e)
        {
            dynamic grabInputField = NativeEditor["IsGrabbed"];
            grabInputField.Value = !grabInputField.Value;
        }

        public void OnChangeModeShowDebug(object s, ExecutedRoutedEventArgs e)
        {
            dynamic showDebugField = NativeEditor["ShowDebug"];
            showDebugField.Value = !showDebugField.Value;
        }

        public void OnChangeModeFullScreen(object s, ExecutedRoutedEventArgs e)
        {
            dynamic fullScreenField = NativeEditor["IsInFullscreenMode"];
            fullScreenField.Value = !fullScreenField.Value;
        }

        public void OnCenterView(object s, ExecutedRoutedEventArgs e)
        {
            dynamic centerView = NativeEditor["CenterView"];
            centerView.Value = !centerView.Value;
        }

        public void OnResetView(object s, ExecutedRoutedEventArgs e)
        {
            dynamic resetView = NativeEditor["ResetView"];
            resetView.Value = !resetView.Value;
        }

        public void OnSnapCamera_Right(object s, ExecutedRoutedEventArgs e)
        {
            dynamic snapView = NativeEditor["SnapViewToAxis"];
            // The sign of the SnapViewToAxis value picks the direction and the magnitude picks the
            // axis: 1 for right/left, 2 for top/bottom, 3 for front/back.
            snapView.Value = 1;
        }

        public void OnSnapCamera_Left(object s, ExecutedRoutedEventArgs e)
        {
            dynamic snapView = NativeEditor["SnapViewToAxis"];
            snapView.Value = -1;
        }

        public void OnSnapCamera_Top(object s, ExecutedRoutedEventArgs e)
        {
            dynamic snapView = NativeEditor["SnapViewToAxis"];
            snapView.Value = 2;
        }

        public void OnSnapCamera_Bottom(object s, ExecutedRoutedEventArgs e)
        {
            dynamic snapView = NativeEditor["SnapViewToAxis"];
            snapView.Value = -2;
        }

        public void OnSnapCamera_Front(object s, ExecutedRoutedEventArgs e)
        {
            dynamic snapView = NativeEditor["SnapViewToAxis"];
            snapView.Value = 3;
        }

        public void OnSnapCamera_Back(object s, ExecutedRoutedEventArgs e)
        {
            dynamic snapView = NativeEditor["SnapViewToAxis"];
            snapView.Value = -3;
        }

        public void OnPauseProfiler(object s, ExecutedRoutedEventArgs e)
        {
        }

        public void OnChangeModeFrameLimiter(object s, ExecutedRoutedEventArgs e)
        {
            // Steps forward through the cycle Infinity → 15 → 30 → 60 → Infinity (written as 0).
            // An unrecognised name writes nothing, but RefreshFrameLimiter is still called.
            if (FrameLimiterName == "FrameLimiter_Infinity")
                ModuleConfigManager.ModulesConfig["Core"]["MaxFPS"].Value = 15.0f;
            else if (FrameLimiterName == "FrameLimiter_60")
                ModuleConfigManager.ModulesConfig["Core"]["MaxFPS"].Value = 0.0f;
            else if (FrameLimiterName == "FrameLimiter_30")
                ModuleConfigManager.ModulesConfig["Core"]["MaxFPS"].Value = 60.0f;
            else if (FrameLimiterName == "FrameLimiter_15")
                ModuleConfigManager.ModulesConfig["Core"]["MaxFPS"].Value = 30.0f;                       

            RefreshFrameLimiter();
        }

        public void OnChangeModeFrameLimiterReverse(object s, ExecutedRoutedEventArgs e)
        {
	        // Steps backward through the cycle Infinity → 60 → 30 → 15 → Infinity (0). This
	        // handler only writes MaxFPS and never sets FrameLimiterName.
	        if (FrameLimiterName == "FrameLimiter_Infinity")
                ModuleConfigManager.ModulesConfig["Core"]["MaxFPS"].Value = 60.0f;
            else if (FrameLimiterName == "FrameLimiter_60")
                ModuleConfigManager.ModulesConfig["Core"]["MaxFPS"].Value = 30.0f;
            else if (FrameLimiterName == "FrameLimiter_30")
                ModuleConfigManager.ModulesConfig["Core"]["MaxFPS"].Value = 15.0f;
            else if (FrameLimiterName == "FrameLimiter_15")
                ModuleConfigManager.ModulesConfig["Core"]["MaxFPS"].Value = 0.0f;

            
            RefreshFrameLimiter();
        }

        public void OnOpenToWorkspace(object s, ExecutedRoutedEventArgs e)
        {
        }
    }
}
