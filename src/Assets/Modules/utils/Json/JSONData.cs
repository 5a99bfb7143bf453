using System.Globalization;
using System.Text;

namespace Assets.modules.utils.Json
{
    /// <summary>
    /// A single JSON value: string, number, true/false or null. The value is kept as its text, so
    /// numbers keep the digits they were read or written with; the kind decides how it is written
    /// back (only strings get quotes).
    /// </summary>
    public class JSONData : JSONNode
    {
        internal enum Kind
        {
            String,
            Number,
            Bool,
            Null
        }

        private string text;
        private Kind kind;

        /// <summary>
        /// A null string makes a JSON null.
        /// </summary>
        public JSONData(string value)
        {
            SetString(value);
        }

        public JSONData(int value)
        {
            Set(value.ToString(CultureInfo.InvariantCulture), Kind.Number);
        }

        public JSONData(long value)
        {
            Set(value.ToString(CultureInfo.InvariantCulture), Kind.Number);
        }

        public JSONData(float value)
        {
            Set(value.ToString("R", CultureInfo.InvariantCulture), Kind.Number);
        }

        public JSONData(double value)
        {
            Set(value.ToString("R", CultureInfo.InvariantCulture), Kind.Number);
        }

        public JSONData(bool value)
        {
            Set(value ? "true" : "false", Kind.Bool);
        }

        internal JSONData(string text, Kind kind)
        {
            Set(text, kind);
        }

        private void Set(string text, Kind kind)
        {
            this.text = text;
            this.kind = kind;
        }

        private void SetString(string value)
        {
            if (value == null)
                Set("null", Kind.Null);
            else
                Set(value, Kind.String);
        }

        internal void CopyFrom(JSONData other)
        {
            Set(other.text, other.kind);
        }

        internal bool IsJsonNull
        {
            get { return kind == Kind.Null; }
        }

        public override string Value
        {
            get { return text; }
            set { SetString(value); }
        }

        public override bool AsBool
        {
            get { return kind == Kind.Null ? false : base.AsBool; }
            set { base.AsBool = value; }
        }

        /// <summary>
        /// The bare value, as the game's readers of a single value use it (a key, a name, an id):
        /// a string without quotes, a JSON null as "null". Objects and arrays still write their
        /// strings quoted.
        /// </summary>
        public override string ToString()
        {
            return text;
        }

        protected override void Assign(JSONData data)
        {
            CopyFrom(data);
        }

        internal override void WriteTo(StringBuilder builder)
        {
            if (kind == Kind.String)
                WriteString(builder, text);
            else
                builder.Append(text);
        }
    }
}
