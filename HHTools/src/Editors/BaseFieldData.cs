using System;
using System.Windows;

namespace HHTools.Editors
{
    /// <summary>
    /// Base model of one node field: its owner object and block, the underlying field and a single
    /// connector. Disposing releases the connector.
    /// </summary>
    public abstract class BaseFieldData : DependencyObject, IDisposable
    {
        public HHBaseObject OwnerObject { get; set; }
        public VirtualBlock OwnerVisualBlock { get; set; }
        public HHBaseObjectField Field;
        public NodalEditorTools.Connector FieldConnector { get; set; }

        /// <summary>
        /// Field ID, unique for this object
        /// </summary>
        public uint Index { get; internal set; }

        /// <summary>
        /// Name of the field
        /// </summary>
        public string FieldName { get; internal set; }

        /// <summary>
        /// Description of the field
        /// </summary>
        public string FieldDescrition { get; internal set; }

        /// <summary>
        /// Used inside editor - only to highlight an input or output field
        /// </summary>
        public static readonly DependencyProperty IsFieldCompatibleProperty = DependencyProperty.Register("IsFieldCompatible", typeof(bool), typeof(BaseFieldData), new UIPropertyMetadata(false));

        /// <summary>
        /// Used inside editor - only to highlight an input or output field
        /// </summary>
        public bool IsFieldCompatible
        {
            get { return (bool)GetValue(IsFieldCompatibleProperty); }
            set 
            {
                SetValue(IsFieldCompatibleProperty, value);

                // Setting the highlight on an array input also sets it on each element field, so
                // the whole array highlights together.
                InputFieldData input = this as InputFieldData;
                if (input != null && input.IsArray)
                {
                    // IsArray is true only for ArrayInputFieldData, so this cast never yields
                    // null.
                    ArrayInputFieldData array = input as ArrayInputFieldData;
                    if (array.Fields != null)
                    {
                        foreach (InputFieldData field in array.Fields)
                        {
                            field.IsFieldCompatible = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public BaseFieldData()
        {
        }

        /// <summary>
        /// Base constructor
        /// </summary>
        /// <param name="field"></param>
        /// <param name="ownerVisualBlock"></param>
        /// <param name="ow"></param>
        public BaseFieldData(HHBaseObjectField field, VirtualBlock ownerVisualBlock, HHBaseObject ow)
        {
            OwnerObject = ow;
            OwnerVisualBlock = ownerVisualBlock;
            Field = field;

            // Without a field, Index, FieldName and FieldDescrition keep their defaults of 0 and
            // null.
            if (Field != null)
            {
                Index = Field.FieldID;
                FieldName = Field.Name;
                FieldDescrition = Field.Description;
            }

            IsFieldCompatible = false;

            // The connector starts on the left, as for an input; OutputFieldData turns it right
            // after this constructor runs.
            FieldConnector = new NodalEditorTools.Connector(this);
            FieldConnector.Orientation = NodalEditorTools.ConnectorOrientation.Left;
        }

        /// <summary>
        /// Field's data has changed
        /// </summary>
        /// <param name="field"></param>
        /// <param name="data"></param>
        public void ValueChanged(HHBaseObjectField field, object data)
        {
            // Any change to the field's data redraws the link; the field and data arguments are
            // not used.
            RefreshLink();
        }

        #region To override
        /// <summary>
        /// Update the link
        /// </summary>
        public virtual void RefreshLink()
        {
        }

        /// <summary>
        /// Some fields can have not anymore connectrion available
        /// </summary>
        public virtual void RemoveUselessLinks()
        {

        }
        #endregion

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose...
        /// </summary>
        private bool m_FieldDisposed = false;
        /// <summary>
        /// m_FieldDisposed turns repeated calls into no-ops; the connector is released only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_FieldDisposed)
            {
                if (disposing)
                {
                    FieldConnector = null;
                }
                
                // Note disposing has been done.
                m_FieldDisposed = true;
            }
        }
    }
}
