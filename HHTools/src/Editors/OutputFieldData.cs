using System.Collections.Generic;

namespace HHTools.Editors
{
    /// <summary>
    /// Class representing the output field and its options
    /// </summary>
    public class OutputFieldData : BaseFieldData
    {
        /// <summary>
        /// Inputs linked to this output; each input adds itself when its link is built and removes
        /// itself when the link is cleared.
        /// </summary>
        public List<InputFieldData> InputFieldsConnectedTo = new List<InputFieldData>();

        /// <summary>
        /// Empty constructor
        /// </summary>
        public OutputFieldData()
        {

        }

        /// <summary>
        /// BAse constructor
        /// </summary>
        /// <param name="field"></param>
        /// <param name="owner"></param>
        /// <param name="ow"></param>
        public OutputFieldData(HHBaseObjectField field, VirtualBlock owner, HHBaseObject ow) : 
               base(field, owner, ow)
        {
           // Overrides the Left orientation set by the base constructor.
           FieldConnector.Orientation = NodalEditorTools.ConnectorOrientation.Right;
        }
    }
}
