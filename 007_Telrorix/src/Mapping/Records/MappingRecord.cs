using System.Collections.Generic;

namespace Mapping.Records
{
    /// <summary>
    /// One message as the renderer lays it out: the original text and emotion map, the render text
    /// (tokens and inserted breaks) with the map of its token positions, and the line space, font
    /// name and font size it was built for, which decide whether the cached record is reused.
    /// </summary>
    internal class MappingRecord
    {
        private string text;
        private Dictionary<uint, uint> codeMap;
        private string prefix;
        private Dictionary<uint, uint> aliasMap;
        private int version;
        private string source;
        private int fontSize;

        public MappingRecord(string text, Dictionary<uint, uint> codeMap, string prefix, Dictionary<uint, uint> aliasMap, int version, string source, int fontSize)
        {
            this.text = text;
            this.codeMap = codeMap;
            this.prefix = prefix;
            this.aliasMap = aliasMap;
            this.version = version;
            this.source = source;
            this.fontSize = fontSize;
        }

        public string GetPrefix() { return this.prefix; }
        public Dictionary<uint, uint> GetAliasMap() { return this.aliasMap; }
        public Dictionary<uint, uint> GetCodeMap() { return this.codeMap; }
        public int GetVersion() { return this.version; }
        public string GetSource() { return this.source; }
        public int GetFontSize() { return this.fontSize; }
    }
}
