namespace HHTools.Editors
{
    using HHTools.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Particle evolver spline.
    /// </summary>
    public class ParticleEvolverSpline : ParticleEvolver
    {
        /// <summary>
        /// The curve editor.
        /// </summary>
        private CurveEditor _CurveEditor;

        /// <summary>
        /// The list fields.
        /// </summary>
        private List<string> _ListFields = new List<string>();

        /// <summary>
        /// The current dimension.
        /// </summary>
        public int CurrentDimension = 1;

        /// <summary>
        /// The updating fields.
        /// </summary>
        public bool _UpdatingFields;

        /// <summary>
        /// The current name.
        /// </summary>
        public string CurrentName;

        /// <summary>
        /// Initializes a new instance of the <see cref="HHTools.Editors.ParticleEvolverSpline"/> class.
        /// </summary>
        /// <param name="ed">Ed.</param>
        /// <param name="parent">Parent.</param>
        /// <param name="state">State.</param>
        /// <param name="pEvol">P evol.</param>
        public ParticleEvolverSpline(ParticleEditor ed, ParticleNode parent, ParticleState state, HHBaseObject pEvol)
            : base(ed, parent, state, pEvol)
        {
            // Update fields when a curve name changes.
            BaseObject["Name"].Notifiers += UpdateFieldName;

            // Get current field dimension.
            this.CurrentDimension = m_Editor.ToolFields.GetFieldDimension(m_State.m_Descriptor.Descriptor, BaseObject["Name"].Value);

            // Update curve dimension.
            if (_CurveEditor != null)
            {
                // _CurveEditor is never assigned before this point in the constructor, so this
                // call does not run during construction.
                this._CurveEditor.OnSetDimension(this.CurrentDimension);
            }

            if (m_State != null && m_State.m_Descriptor != null)
            {
                // Update fields once we modify custom fields in the descriptor.
                m_State.m_Descriptor.Descriptor["CustomFields"].Notifiers += this.OnUpdateFields;
            }

            // If the game is already loaded, the field list is filled straight away instead of
            // waiting for the load event.
            if (ed.IsGameLoaded)
            {
                this.OnGameLoaded();
            }
        }

        /// <summary>
        /// Ons the game loaded.
        /// </summary>
        public override void OnGameLoaded()
        {
            base.OnGameLoaded();

            if (this.m_State != null && this.m_State.m_Descriptor != null)
            {
                this.OnUpdateFields(this.m_State.m_Descriptor.Descriptor["CustomFields"].Value);
            }
        }

        /// <summary>
        /// Raises the refresh event.
        /// </summary>
        /// <param name="res">Res.</param>
        private void OnRefresh(LayerFieldsHelper.AsyncFieldResult res)
        {
            List<string> myList = new List<string>();
            foreach (var item in res.Fields)
            {
                // Private fields are left out, so only public field names can be chosen.
                if (!item.IsPrivate)
                {
                    myList.Add(item.FieldName);
                }
            }

            // The list is replaced as a whole rather than changed in place, and then the change is
            // announced.
            _ListFields = myList;
            OnPropertyChanged("ListFields");
        }

        /// <summary>
        /// Ons the dispose.
        /// </summary>
        public override void OnDispose()
        {
            // Each handler added in the constructor is removed here, so the disposed node no
            // longer reacts to name or descriptor changes.
            BaseObject["Name"].Notifiers -= UpdateFieldName;

            if (m_State != null && m_State.m_Descriptor != null && m_State.m_Descriptor.Descriptor != null)
            {
                var descriptor = m_State.m_Descriptor.Descriptor;
                descriptor["CustomFields"].Notifiers -= this.OnUpdateFields;
            }
        }

        /// <summary>
        /// Ons the update fields.
        /// </summary>
        /// <returns>The update fields.</returns>
        /// <param name="val">Value.</param>
        private bool OnUpdateFields(object val)
        {
            // The list arrives asynchronously through OnRefresh. The notification below fires
            // before that, while the old list is still in place.
            this.m_Editor.ToolFields.m_CurrentFieldList.GetFieldList(this.m_State.m_Descriptor.Descriptor, true, this.OnRefresh, false);

            OnPropertyChanged("ListFields");
            return true;
        }

        /// <summary>
        /// Gets the list fields.
        /// </summary>
        /// <value>The list fields.</value>
        public List<string> ListFields
        {
            get
            {
                return _ListFields;
            }
        }

        /// <summary>
        /// Updates the name of the field.
        /// </summary>
        /// <returns><c>true</c>, if field name was updated, <c>false</c> otherwise.</returns>
        /// <param name="val">Value.</param>
        public bool UpdateFieldName(object val)
        {
            var tmpVal = val as String;
            // The value is re-applied only when it differs from the last name set through
            // SetBaseObjectCurve. This keeps the setter's own write from looping back through this
            // notifier.
            if (this.CurrentName != tmpVal)
            {
                SelectedItem = tmpVal;
            }
            
            // Raised in every case, so bound views resync even when nothing was reassigned.
            OnPropertyChanged("SelectedItem");
            return true;
        }

        /// <summary>
        /// Sets the base object curve.
        /// </summary>
        /// <returns><c>true</c>, if base object curve was set, <c>false</c> otherwise.</returns>
        /// <param name="value">Value.</param>
        private bool SetBaseObjectCurve(string value)
        {
            CurrentName = value;
            BaseObject["Name"].SetNewValue(value);

            if (_CurveEditor != null)
            {
                _CurveEditor.OnSetDimension(CurrentDimension);
            }

            return true;
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>The selected item.</value>
        public string SelectedItem
        {
            get
            {
                return BaseObject["Name"].Value;
            }

            set
            {
                // The dimension is taken from the newly chosen field before the name is stored.
                // SetBaseObjectCurve then passes it on to the curve editor.
                CurrentDimension = m_Editor.ToolFields.GetFieldDimension(m_State.m_Descriptor.Descriptor, value);

                CreateCurveEditorIFN();
                // The name is written later through the dispatcher, not inline. The getter keeps
                // returning the old name until that queued call runs.
                DispatcherHelper.PKThread.BeginInvoke(new Func<string, bool>(SetBaseObjectCurve), value);
            }
        }

        /// <summary>
        /// Gets the properties.
        /// </summary>
        /// <returns>The properties.</returns>
        public override List<PropertyItem> GetProperties()
        {
            if (BaseObject != null)
            {
                HHBaseObjectField obj = BaseObject["Evaluator"];
                HHBaseObjectLink link = obj.Value as HHBaseObjectLink;
                if (link != null)
                {
                    HHBaseObject evaluator = link.BaseObject;
                    if (evaluator != null)
                    {
                        // Only the limits, probability flag and quality of the evaluator are
                        // exposed as properties.
                        List<PropertyItem> properties = new List<PropertyItem>(
                                                            HBOProperties.BuildPropertyItems(evaluator).Where(r =>
                                                                r.DisplayName == "MinLimits" || r.DisplayName == "MaxLimits" ||
                                                                r.DisplayName == "IsProbabilityCurve" || r.DisplayName == "Quality"));
                        return properties;
                    }
                }
            }
            // Returns an empty list, never null, when there is no linked evaluator.
            return new List<PropertyItem>();
        }

        /// <summary>
        /// Raises the paste event.
        /// </summary>
        /// <param name="index">Index.</param>
        public override void OnPaste(int index)
        {
            string pasteString = System.Windows.Clipboard.GetText();
            // Everything created and changed inside the scope is grouped into one "Paste"
            // transaction, which is closed after the scope ends.
            BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Paste", "Pasted a SamplerCurve Evolver from clipboard content", null);
            using (new Scope())
            {
                var evaluator = BaseObject["Evaluator"];
                // When there is no evaluator yet, a new CParticleSamplerCurve is created and
                // linked, so the paste always has a target.
                if (string.IsNullOrEmpty(evaluator.Value.TargetPath))
                {
                    HHBaseObject baseObject = AsyncBaseObjectResult.WaitingNewBaseObject(this.BaseObject.File, "CParticleSamplerCurve", null, new Point(0, 0));
                    evaluator.Value = new HHBaseObjectLink(baseObject.FullName);
                }

                // The link is read again after the possible assignment above, so it refers to the
                // newly created evaluator when one was made.
                var evaluatorLink = BaseObject["Evaluator"].Value as HHBaseObjectLink;
                if (evaluatorLink != null)
                {
                    PasteCurveValues(evaluatorLink.BaseObject, pasteString, index);
                }
            }

            BaseObject.File.ActionManager.InvokeEndLastTransaction();

            // The cached editor is dropped so that it is rebuilt against the evaluator and values
            // just pasted.
            RefreshCurveEditor();
        }

        /// <summary>
        /// Creates the curve editor if needed.
        /// </summary>
        private void CreateCurveEditorIFN()
        {
            if (_CurveEditor == null)
            {
                var evaluator = BaseObject["Evaluator"];
                if (!string.IsNullOrEmpty(evaluator.Value.TargetPath))
                {
                    _CurveEditor = CurveEditor.CreateCurveEditor(evaluator.Value.TargetPath, (this.ParentNode as ParticleNode).m_Editor);
                }
            }
        }

        /// <summary>
        /// Refreshs the editor.
        /// </summary>
        /// <returns>The editor.</returns>
        public override UserControl RefreshEditor()
        {
            CreateCurveEditorIFN();
            return _CurveEditor;
        }

        /// <summary>
        /// Refreshs the curve editor.
        /// </summary>
        public void RefreshCurveEditor()
        {
            // Setting this to null makes the next RefreshEditor call build a fresh CurveEditor
            // through CreateCurveEditorIFN.
            _CurveEditor = null;
            this.m_Editor.ToolLayers.RefreshCurrentNode();
        }

        /// <summary>
        /// Pastes the curve values.
        /// </summary>
        /// <param name="targetObject">Target object.</param>
        /// <param name="pasteString">Paste string.</param>
        /// <param name="index">Index.</param>
        public static void PasteCurveValues(HHBaseObject targetObject, string pasteString, int index)
        {
            // The clipboard text is merged into the target's file, and the resulting objects are
            // scanned for a curve.
            List<HHBaseObject> baseObjects = AsyncBaseObjectMergeFileResult.WaitingMergeFiles(
                                             targetObject.File,
                                             pasteString);
            foreach (var item in baseObjects)
            {
                if (item.HandlerName == "CSamplerCurve" || item.HandlerName == "CParticleSamplerCurve")
                {
                    targetObject["ValueType"].Value = item["ValueType"].Value;
                    targetObject["FloatValues"].Value = item["FloatValues"].Value;
                    HHBaseObjectVector<float> times = item["Times"].Value;
                    int num = times.Count;
                    // minTime starts at zero, so the shift only happens when some key time is
                    // negative. Keys that all start above zero, such as 0.2 to 0.6, are not moved.
                    float minTime = 0;
                    float maxTime = 0;
                    foreach (float pTime in times)
                    {
                        if (pTime < minTime)
                        {
                            minTime = pTime;
                        }
                    }

                    // Shifting by the most negative time puts the earliest key at zero. For
                    // example, times -0.5, 0, 1.5 become 0, 0.5, 2.
                    if (minTime != 0)
                    {
                        for (int i = 0; i < num; i++)
                        {
                            times[i] -= minTime;
                        }
                    }

                    // The maximum is only searched after the shift, so it is measured from the new
                    // zero.
                    foreach (float pTime in times)
                    {
                        if (pTime > maxTime)
                        {
                            maxTime = pTime;
                        }
                    }

                    // Dividing by the maximum puts the last key at one. For example, 0, 0.5, 2
                    // becomes 0, 0.25, 1, and 0.2, 0.6 (unshifted) becomes about 0.333, 1; an
                    // all-zero range is left as is so there is no division by zero.
                    if (maxTime != 1 && maxTime != 0)
                    {
                        for (int i = 0; i < num; i++)
                        {
                            // The times are changed in place in the vector read from the merged
                            // item, and that same vector is then stored on the target.
                            times[i] = times[i] / maxTime;
                        }
                    }

                    targetObject["Times"].Value = times;

                    // Tangents are copied only when the pasted curve has some. An empty vector
                    // leaves the target's existing tangents as they were.
                    HHBaseObjectVector<float> floatTangent = item["FloatTangents"].Value;
                    if (floatTangent.Count > 0)
                    {
                        targetObject["FloatTangents"].Value = floatTangent;
                    }

                    // Only the first object with a matching curve handler is used. Any later
                    // matching curves in the pasted content are ignored.
                    break;
                }
            }
        }
    }
}
