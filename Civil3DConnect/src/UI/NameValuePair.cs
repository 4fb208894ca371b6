namespace Civil3DConnect.UI
{
    /// <summary>
    /// A list entry that shows its name and carries its value, e.g. a task in a ComboBox.
    /// </summary>
    public class NameValuePair
    {
        private readonly string _name;

        public NameValuePair(string name, object value)
        {
            this._name = name;
            this.Value = value;
        }

        public object Value { get; }

        public override string ToString()
        {
            return this._name;
        }
    }
}
