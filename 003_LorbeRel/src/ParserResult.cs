namespace LorbeRel
{
    /// <summary>
    /// What IParser.Decode found in a frame: the kind of code and its text (the two strings
    /// IScanner.Scan hands its callback).
    /// </summary>
    public class ParserResult
    {
        public string Type;
        public string Value;

        public ParserResult(string type, string value)
        {
            Type = type;
            Value = value;
        }
    }

    /// <summary>
    /// The options an IScanner runs with.
    /// </summary>
    public class ScannerSettings
    {
    }
}
