namespace Syvetix.EFP
{
    /// <summary>
    /// A key name and the value a record must hold under it. Values are compared as text, so a
    /// parameter equals another parameter of the same name and value, and equals a raw value
    /// whose text is the same.
    /// </summary>
    public class SearchParameter
    {
        public SearchParameter(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }
        public string Name { get; set; }
        public object Value { get; set; }
        public override int GetHashCode()
        {
            return $"{Name} - {Value}".GetHashCode();
        }
        public override bool Equals(object obj)
        {
            SearchParameter other = obj as SearchParameter;
            if (other != null)
                return other.Name == Name && other.Value?.ToString() == Value?.ToString();
            return obj?.ToString() == Value?.ToString();
        }
    }
}
