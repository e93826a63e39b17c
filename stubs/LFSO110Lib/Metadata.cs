// Stand-in for the vendor's repository server client library (LFSO110Lib): templates, template fields,
// field data with validation (types, sizes, lists, constraints, required fields, multi-value groups) and
// dynamic-field rules with their lookup queries.
namespace LFSO110Lib
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;

    public class LFTemplateClass : LFTemplate
    {
        internal readonly LfTemplate Def;
        internal readonly LFDatabaseClass Db;

        internal LFTemplateClass(LfTemplate def, LFDatabaseClass db)
        {
            Def = def;
            Db = db;
        }

        public int ID { get { return Def.Id; } }
        public string Name { get { return Def.Name; } }
        public int Count { get { return Def.Fields.Count; } }
        public LFDatabase Database { get { return Db; } }

        public object this[int index]
        {
            get
            {
                if (index < 1 || index > Def.Fields.Count)
                    throw LfError.Cr(LfError.OutOfRange, "Field index out of range: " + index);
                return new LFTemplateFieldClass(Def.Fields[index - 1], Db);
            }
        }

        public bool GetFieldRequiredForTemplateByFieldName(string fieldName)
        {
            return Def.RequiredFields.Contains(Db.Repo.Field(fieldName).Id);
        }

        /// <summary>The multi-value group holding the field, or 0.</summary>
        public int GetTemplateFieldGroupByFieldName(string fieldName)
        {
            int group;
            return Def.FieldGroups.TryGetValue(Db.Repo.Field(fieldName).Id, out group) ? group : 0;
        }

        public object get_TemplateFieldGroupName(int groupId)
        {
            string name;
            if (!Def.GroupNames.TryGetValue(groupId, out name))
                throw LfError.Cr(LfError.FieldNotFound, "Field group not found: " + groupId);
            return name;
        }

        public ILFFormLogicRuleCollection GetAllFieldFormLogicRules()
        {
            Db.Session.Check();
            return new LFFormLogicRuleCollectionClass(Def.Rules);
        }
    }

    /// <summary>
    /// A field of the repository, or (made with new) a free-standing definition used to test a value
    /// against a size and constraint.
    /// </summary>
    [ProgId("LFSO110.TemplateField")]
    public class LFTemplateFieldClass : LFTemplateField
    {
        internal readonly LfField Def;
        internal readonly LFDatabaseClass Db;

        public LFTemplateFieldClass()
        {
            Def = new LfField { Name = string.Empty, Type = Field_Type.FTYPE_CHAR, Regex = string.Empty, RegexError = string.Empty };
        }

        internal LFTemplateFieldClass(LfField def, LFDatabaseClass db)
        {
            Def = def;
            Db = db;
        }

        private LfField Settable
        {
            get
            {
                if (Db != null)
                    throw new NotSupportedException("Repository fields are changed through the administration tools.");
                return Def;
            }
        }

        public int ID { get { return Def.Id; } }
        public string Name { get { return Def.Name; } }
        public Field_Type Type { get { return Def.Type; } set { Settable.Type = value; } }
        public int Size { get { return Def.Size; } set { Settable.Size = value; } }
        public string Regex { get { return Def.Regex; } set { Settable.Regex = value ?? string.Empty; } }
        public string RegexError { get { return Def.RegexError; } }
        public bool Required { get { return Def.Required; } }
        public bool MultiValued { get { return Def.MultiValued; } }
        public object Default { get { return Def.Default; } }
        public LFDatabase Database { get { return Db; } }
        public int Count { get { return Def.Items.Count; } }

        public string this[int index]
        {
            get
            {
                if (index < 1 || index > Def.Items.Count)
                    throw LfError.Cr(LfError.OutOfRange, "List item index out of range: " + index);
                return Def.Items[index - 1];
            }
        }

        public LFEffectiveRights EffectiveRights
        {
            get
            {
                LfUser user = Db.Session.User;
                return new LFEffectiveRightsClass(r => Def.Acl.Allows(user, r));
            }
        }

        public ILFCollection GetAllTemplates()
        {
            LFDatabaseClass db = Db.Session.Db;
            return new LFCollectionClass(Db.Repo.Templates.Where(t => t.Fields.Contains(Def)).Select(t => new LFTemplateClass(t, db)).ToList());
        }

        public bool ValidateRegex(string value)
        {
            return Satisfies(Def, value ?? string.Empty);
        }

        /// <summary>Size limit and constraint (a regular expression the whole value must match).</summary>
        internal static bool Satisfies(LfField field, string value)
        {
            if (field.Size > 0 && value.Length > field.Size)
                return false;
            if (string.IsNullOrEmpty(field.Regex))
                return true;
            try
            {
                return System.Text.RegularExpressions.Regex.IsMatch(value, "^(?:" + field.Regex + ")$");
            }
            catch (ArgumentException)
            {
                throw LfError.Cr(LfError.Syntax, "The field constraint is not a valid expression: " + field.Regex);
            }
        }
    }

    public class LFErrorObjectClass : ILFErrorObject
    {
        internal LFErrorObjectClass(string name, int code)
        {
            ObjectName = name;
            ErrorCode = code;
        }

        public string ObjectName { get; private set; }
        public int ErrorCode { get; private set; }
    }

    public class LFErrorObjectsClass : ILFErrorObjects
    {
        private readonly List<LFErrorObjectClass> errors;
        internal LFErrorObjectsClass(List<LFErrorObjectClass> errors) { this.errors = errors; }
        public IEnumerator GetEnumerator() { return errors.GetEnumerator(); }
    }

    /// <summary>
    /// Field values of an entry (or, made with new, of no entry) with their template. Values are held
    /// here until Update checks them and saves them to the entry.
    /// </summary>
    [ProgId("LFSO110.FieldData")]
    public class LFFieldDataClass : LFFieldData
    {
        private readonly LfNode node;
        private readonly LFConnectionClass conn;
        private LfRepository repo;
        private LFDatabaseClass db;
        private LfTemplate template;
        private Dictionary<int, object[]> values = new Dictionary<int, object[]>();
        private readonly List<LFErrorObjectClass> bad = new List<LFErrorObjectClass>();

        public LFFieldDataClass()
        {
        }

        internal LFFieldDataClass(LfNode node, LFConnectionClass conn)
        {
            this.node = node;
            this.conn = conn;
            repo = node.Repository;
            db = conn.Db;
            lock (LfStore.Sync)
            {
                template = node.Template;
                values = node.Values.ToDictionary(p => p.Key, p => (object[])p.Value.Clone());
            }
        }

        /// <summary>The template's fields, then other fields that hold values.</summary>
        private List<LfField> Fields
        {
            get
            {
                var fields = template == null ? new List<LfField>() : template.Fields.ToList();
                if (repo != null)
                    fields.AddRange(values.Keys.Select(id => repo.Fields.First(f => f.Id == id)).Where(f => !fields.Contains(f)));
                return fields;
            }
        }

        private LfField FieldNamed(string name)
        {
            if (repo == null)
                throw LfError.Cr(LfError.FieldNotFound, "Template field not found (no template set): " + name);
            return repo.Field(name);
        }

        private LfField FieldAt(int index)
        {
            List<LfField> fields = Fields;
            if (index < 1 || index > fields.Count)
                throw LfError.Cr(LfError.OutOfRange, "Field index out of range: " + index);
            return fields[index - 1];
        }

        private bool Grouped(LfField field)
        {
            return template != null && template.FieldGroups.ContainsKey(field.Id);
        }

        public LFTemplate Template
        {
            get { return template == null ? null : new LFTemplateClass(template, db); }
            set
            {
                LFTemplateClass t = value as LFTemplateClass;
                if (t == null)
                {
                    template = null;
                    return;
                }
                if (repo != null && repo != t.Db.Repo)
                    throw LfError.Cr(LfError.InvalidOperation, "The template belongs to another repository.");
                repo = t.Db.Repo;
                db = t.Db;
                template = t.Def;
            }
        }

        public int FieldCount { get { return Fields.Count; } }
        public string get_FieldName(int index) { return FieldAt(index).Name; }
        public Field_Type get_FieldTypeByIndex(int index) { return FieldAt(index).Type; }
        public Field_Type get_FieldType(string fieldName) { return FieldNamed(fieldName).Type; }

        /// <summary>Null when empty; an object[] for multi-value and grouped fields, else the value.</summary>
        public object get_Field(string fieldName)
        {
            LfField field = FieldNamed(fieldName);
            object[] v;
            if (!values.TryGetValue(field.Id, out v) || v.Length == 0)
                return null;
            return field.MultiValued || Grouped(field) ? (object)v.Clone() : v[0];
        }

        /// <summary>null clears the field; an array sets every value of a multi-value field.</summary>
        public void set_Field(string fieldName, object value)
        {
            LfField field = FieldNamed(fieldName);
            if (value == null)
                values.Remove(field.Id);
            else if (value is Array && !(value is byte[]))
                values[field.Id] = ((Array)value).Cast<object>().ToArray();
            else
                values[field.Id] = new[] { value };
        }

        public string get_FieldAsString(string fieldName)
        {
            LfField field = FieldNamed(fieldName);
            object[] v;
            if (!values.TryGetValue(field.Id, out v))
                return string.Empty;
            return string.Join("; ", v.Where(x => x != null).Select(x => Text(field, x)));
        }

        internal string FirstText(LfField field)
        {
            object[] v;
            return values.TryGetValue(field.Id, out v) ? v.Where(x => x != null).Select(x => Text(field, x)).FirstOrDefault() : null;
        }

        private static string Text(LfField field, object value)
        {
            if (value is DateTime)
            {
                DateTime d = (DateTime)value;
                return field.Type == Field_Type.FTYPE_DATE ? d.ToShortDateString()
                    : field.Type == Field_Type.FTYPE_TIME ? d.ToShortTimeString()
                    : d.ToShortDateString() + " " + d.ToShortTimeString();
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        public ILFErrorObjects BadFieldValues { get { return new LFErrorObjectsClass(bad.ToList()); } }

        /// <summary>
        /// Checks every value; on failure BadFieldValues names the fields and a COMException carries the
        /// first error. Otherwise the values (grouped fields padded to equal rows) go to the entry.
        /// </summary>
        public void Update()
        {
            bad.Clear();
            var checkedValues = new Dictionary<int, object[]>();
            int firstError = 0;
            foreach (LfField field in Fields)
            {
                object[] raw;
                values.TryGetValue(field.Id, out raw);
                var list = new List<object>();
                int error = 0;
                foreach (object v in raw ?? new object[0])
                {
                    if (v == null || (v is string && ((string)v).Length == 0))
                    {
                        if (Grouped(field))
                            list.Add(null);
                        continue;
                    }
                    object converted;
                    error = ConvertValue(field, v, out converted);
                    if (error != 0)
                        break;
                    list.Add(converted);
                }
                bool empty = list.All(x => x == null);
                if (error == 0 && !field.MultiValued && !Grouped(field) && list.Count > 1)
                    error = LfError.BadValue;
                if (error == 0 && empty && (field.Required || (template != null && template.RequiredFields.Contains(field.Id))))
                    error = LfError.MissingRequired;
                if (error == 0 && node != null && Changed(field, list) && !field.Acl.Allows(conn.User, Access_Right.FAR_WRITE))
                    error = LfError.AccessDenied;

                if (error != 0)
                {
                    bad.Add(new LFErrorObjectClass(field.Name, LfError.HResult(error)));
                    firstError = firstError == 0 ? error : firstError;
                }
                else if (!empty)
                {
                    checkedValues[field.Id] = list.ToArray();
                }
            }
            if (firstError != 0)
                throw LfError.Cr(firstError, "Field values not accepted: " + string.Join(", ", bad.Select(b => b.ObjectName)));

            if (template != null)
            {
                foreach (var group in template.FieldGroups.GroupBy(p => p.Value, p => p.Key))
                {
                    int rows = group.Max(id => checkedValues.ContainsKey(id) ? checkedValues[id].Length : 0);
                    foreach (int id in group.Where(id => rows > 0))
                    {
                        object[] v = checkedValues.ContainsKey(id) ? checkedValues[id] : new object[0];
                        Array.Resize(ref v, rows);
                        checkedValues[id] = v;
                    }
                }
            }

            // This stub writes the checked values into the in-memory entry under the store lock,
            // where the library sends them to the repository server.
            if (node != null)
            {
                conn.Check();
                lock (LfStore.Sync)
                {
                    if (node.Deleted)
                        throw LfError.Cr(LfError.EntryNotFound, "The entry has been deleted.");
                    if (node.IsLocked && node.LockOwner != conn)
                        throw LfError.Cr(LfError.ObjectLocked, "The entry is locked by another session: " + node.FullPath);
                    if (!node.Allows(conn.User, Access_Right.ALR_EXECUTE))
                        throw LfError.Cr(LfError.AccessDenied, "The metadata of this entry may not be changed: " + node.FullPath);
                    node.Template = template;
                    node.Values = checkedValues.ToDictionary(p => p.Key, p => (object[])p.Value.Clone());
                }
            }
            values = checkedValues;
        }

        private bool Changed(LfField field, List<object> list)
        {
            object[] old;
            lock (LfStore.Sync)
                node.Values.TryGetValue(field.Id, out old);
            return !(old ?? new object[0]).SequenceEqual(list);
        }

        /// <summary>The value in the field's type, or the error code.</summary>
        private static int ConvertValue(LfField field, object value, out object converted)
        {
            converted = null;
            string text = value as string;
            try
            {
                switch (field.Type)
                {
                    case Field_Type.FTYPE_DATE:
                    case Field_Type.FTYPE_DATETIME:
                    case Field_Type.FTYPE_TIME:
                        DateTime d;
                        if (value is DateTime)
                            d = (DateTime)value;
                        else if (!DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out d) &&
                                 !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                            return LfError.InvalidDate;
                        converted = field.Type == Field_Type.FTYPE_DATE ? d.Date : d;
                        return 0;
                    case Field_Type.FTYPE_LONG:
                        converted = text != null ? long.Parse(text.Trim(), CultureInfo.CurrentCulture) : System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
                        return 0;
                    case Field_Type.FTYPE_INTEGER:
                        converted = text != null ? int.Parse(text.Trim(), CultureInfo.CurrentCulture) : System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                        return 0;
                    case Field_Type.FTYPE_FLOAT:
                        converted = text != null ? double.Parse(text.Trim(), CultureInfo.CurrentCulture) : System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                        return 0;
                    case Field_Type.BOOLEAN:
                        converted = text != null ? bool.Parse(text.Trim()) : System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                        return 0;
                    case Field_Type.FTYPE_LIST:
                        converted = field.Items.FirstOrDefault(i => LfAcl.Same(i, System.Convert.ToString(value, CultureInfo.CurrentCulture)));
                        return converted == null ? LfError.BadValue : 0;
                    case Field_Type.FTYPE_BLOB:
                        converted = value as byte[];
                        return converted == null ? LfError.BadValue : 0;
                    case Field_Type.FTYPE_STRUCT:
                        return LfError.BadValue;
                    default:
                        text = System.Convert.ToString(value, CultureInfo.CurrentCulture);
                        if (field.Size > 0 && text.Length > field.Size)
                            return LfError.BadValue;
                        if (!LFTemplateFieldClass.Satisfies(field, text))
                            return LfError.ConditionNotSatisfied;
                        converted = text;
                        return 0;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException)
            {
                return LfError.BadValue;
            }
        }
    }

    public class LFFormLogicRuleCollectionClass : ILFFormLogicRuleCollection
    {
        private readonly List<LfRule> rules;
        internal LFFormLogicRuleCollectionClass(List<LfRule> rules) { this.rules = rules; }

        public int Count { get { return rules.Count; } }

        public ILFFormLogicRule GetRule(int index)
        {
            if (index < 1 || index > rules.Count)
                throw LfError.Cr(LfError.OutOfRange, "Rule index out of range: " + index);
            return new LFFormLogicRuleClass(rules[index - 1]);
        }
    }

    /// <summary>A dynamic field: its list comes from lookup rows filtered by the parent fields' values.</summary>
    public class LFFormLogicRuleClass : ILFFormLogicRule
    {
        private readonly LfRule rule;
        internal LFFormLogicRuleClass(LfRule rule) { this.rule = rule; }

        public int TemplateFieldID { get { return rule.Field.Id; } }
        public int[] ParentFieldIDs { get { return rule.Parents.Select(p => p.Id).ToArray(); } }
        public bool ValueRequired { get { return rule.ValueRequired; } }

        /// <summary>Rows whose parent columns equal the parents' values; an empty parent matches none.</summary>
        public ILFQuery GetQuery(LFFieldData fieldData)
        {
            LFFieldDataClass data = fieldData as LFFieldDataClass;
            if (data == null)
                throw new ArgumentNullException("fieldData");
            // This stub matches the parents' values against lookup rows kept with the rule in
            // memory, where the library's dynamic fields run their lookup against the external
            // table that the rule names.
            string[] parentValues = rule.Parents.Select(p => (data.FirstText(p) ?? string.Empty).Trim()).ToArray();
            var result = new List<string>();
            if (parentValues.All(v => v.Length > 0))
            {
                foreach (string[] row in rule.Rows.Where(r => r.Length == parentValues.Length + 1))
                {
                    string value = row[parentValues.Length];
                    if (!parentValues.Where((v, i) => !LfAcl.Same(v, row[i].Trim())).Any() && !result.Contains(value))
                        result.Add(value);
                }
            }
            return new LFQueryClass(result);
        }
    }

    public class LFQueryClass : ILFQuery
    {
        private readonly List<string> rows;
        private bool disposed;

        internal LFQueryClass(List<string> rows) { this.rows = rows; }

        public object GetResult()
        {
            if (disposed)
                throw LfError.Cr(LfError.InvalidOperation, "The query has been disposed.");
            return new LFQueryResultClass(rows);
        }

        public void Dispose() { disposed = true; }
    }

    public class LFQueryResultClass : LFQueryResult
    {
        private readonly List<string> rows;
        private int position = -1;

        internal LFQueryResultClass(List<string> rows) { this.rows = rows; }

        public int ColumnCount { get { return 1; } }

        public bool Next()
        {
            if (position < rows.Count)
                position++;
            return position < rows.Count;
        }

        public object GetColumnByIndex(int index)
        {
            if (index != 1)
                throw LfError.Cr(LfError.InvalidColumn, "Column index out of range: " + index);
            if (position < 0 || position >= rows.Count)
                throw LfError.Cr(LfError.InvalidOperation, "The result is not positioned on a row.");
            return new LFQueryColumnClass(rows[position]);
        }
    }

    public class LFQueryColumnClass : ILFQueryColumn
    {
        private readonly string text;
        internal LFQueryColumnClass(string text) { this.text = text; }
        public bool IsNull { get { return text == null; } }
        public string String { get { return text ?? string.Empty; } }
    }
}
