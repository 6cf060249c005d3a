namespace SuiteCRMClient
{
    /// <summary>
    /// Pairs display text with a value for list controls. Both are fixed at construction, and
    /// ToString returns the display text so the list shows it.
    /// </summary>
    public class clsAddValue
    {
        public clsAddValue(string Display, string Value)
        {
            m_Display = Display;
            m_Value = Value;
        }

        // Minor override to make it look nicer in the list.
        public override string ToString()
        {
            return Display;
        }

        // Holder for the value string.
        private string m_Value;

        #region Public properties
        // Store a value from the selection.
        public string Display
        {
            get { return m_Display; }
        }

        // Store an associated value from the selection.
        public string Value
        {
            get { return m_Value; }
        }

        #endregion
        #region Private members

        // Display stuff
        private string m_Display;

        #endregion
    }
}
