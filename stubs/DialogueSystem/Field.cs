// Stand-in for the Dialogue System: Field (a titled value of an asset) and the helpers that read
// and write a list of fields.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PixelCrushers.DialogueSystem
{
    public enum FieldType
    {
        Text,
        Number,
        Boolean,
        Files,
        Localization,
        Actor,
        Item,
        Location
    }

    [Serializable]
    public class Field
    {
        public string title;
        public string value;
        public FieldType type;

        public Field()
        {
        }

        public Field(string title, string value, FieldType type)
        {
            this.title = title;
            this.value = value;
            this.type = type;
        }

        public Field(ChatMapper.Field chatMapperField)
        {
            title = chatMapperField.Title;
            value = chatMapperField.Value;
            FieldType fieldType;
            type = Enum.TryParse(chatMapperField.Type, true, out fieldType) ? fieldType : FieldType.Text;
        }

        public static Field Lookup(List<Field> fields, string title)
        {
            return (fields == null) ? null : fields.Find(f => string.Equals(f.title, title));
        }

        public static bool FieldExists(List<Field> fields, string title)
        {
            return Lookup(fields, title) != null;
        }

        public static string LookupValue(List<Field> fields, string title)
        {
            var field = Lookup(fields, title);
            return (field == null) ? null : field.value;
        }

        /// <summary>
        /// With a language set, "Description" is read from "Description-ru" when that field has a
        /// value.
        /// </summary>
        public static string LookupLocalizedValue(List<Field> fields, string title)
        {
            if (!DialogueLocalization.IsDefaultLanguage)
            {
                var localized = LookupValue(fields, title + "-" + DialogueLocalization.Language);
                if (!string.IsNullOrEmpty(localized)) return localized;
            }
            return LookupValue(fields, title);
        }

        public static int LookupInt(List<Field> fields, string title)
        {
            return (int)LookupFloat(fields, title);
        }

        public static float LookupFloat(List<Field> fields, string title)
        {
            float result;
            return float.TryParse(LookupValue(fields, title), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static bool LookupBool(List<Field> fields, string title)
        {
            return string.Equals(LookupValue(fields, title), "true", StringComparison.OrdinalIgnoreCase);
        }

        public static void SetValue(List<Field> fields, string title, string value, FieldType type)
        {
            var field = Lookup(fields, title);
            if (field == null)
            {
                fields.Add(new Field(title, value, type));
            }
            else
            {
                field.value = value;
                field.type = type;
            }
        }

        public static void SetValue(List<Field> fields, string title, string value)
        {
            var field = Lookup(fields, title);
            SetValue(fields, title, value, (field == null) ? FieldType.Text : field.type);
        }

        public static void SetValue(List<Field> fields, string title, float value)
        {
            SetValue(fields, title, value.ToString(CultureInfo.InvariantCulture), FieldType.Number);
        }

        public static void SetValue(List<Field> fields, string title, int value)
        {
            SetValue(fields, title, value.ToString(CultureInfo.InvariantCulture), FieldType.Number);
        }

        public static void SetValue(List<Field> fields, string title, bool value)
        {
            SetValue(fields, title, value ? "True" : "False", FieldType.Boolean);
        }

        public static List<Field> CopyFields(List<Field> sourceFields)
        {
            var copy = new List<Field>();
            if (sourceFields != null)
            {
                foreach (var field in sourceFields) copy.Add(new Field(field.title, field.value, field.type));
            }
            return copy;
        }
    }
}
