namespace HHTools
{
    /// <summary>
    /// One string of an ArrayStringEditor's list; a new value writes the whole list back through
    /// the editor.
    /// </summary>
    public class ArrayElement
    {
        ArrayStringEditor m_Owner;
        string m_Value;

        public ArrayElement(ArrayStringEditor owner, string value)
        {
            m_Owner = owner;
            m_Value = value;
        }

        public string Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                m_Owner.UpdateValue(m_Owner.Values);
            }
        }
    }
}
