// Stand-in for the vendor's repository server client library (LFSO110Lib): the application object (known
// servers and repositories, locales), server and repository handles, and the 1-based collection.
namespace LFSO110Lib
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;

    public class LFCollectionClass : ILFCollection
    {
        private readonly IList items;

        internal LFCollectionClass(IList items) { this.items = items; }

        public int Count { get { return items.Count; } }

        public object this[int index]
        {
            get
            {
                if (index < 1 || index > items.Count)
                    throw LfError.Cr(LfError.OutOfRange, "Index out of range: " + index);
                return items[index - 1];
            }
        }

        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    [ProgId("LFSO110.Application")]
    public class LFApplicationClass : LFApplication
    {
        public ILFCollection GetAllServers(bool b)
        {
            return new LFCollectionClass(LfStore.Servers.Select(s => new LFServerClass(s, false)).ToList());
        }

        public ILFCollection GetAllDatabases(bool b)
        {
            return new LFCollectionClass(LfStore.Servers.SelectMany(s => s.Repositories).Select(r => new LFDatabaseClass(r, null, false)).ToList());
        }

        public ILFServer GetServerByName(string name)
        {
            return new LFServerClass(LfStore.FindServer(name), false);
        }

        public ILFServer GetSSLServerByName(string name)
        {
            LfServer server = LfStore.FindServer(name);
            if (!server.Tls)
                throw LfError.So(LfError.ConnectFailed, "The repository server '" + name + "' does not accept TLS connections.");
            return new LFServerClass(server, true);
        }

        public LFLocale GetLocale(string localeName, string timeZoneId)
        {
            return new LFLocaleClass(localeName, timeZoneId);
        }
    }

    public class LFServerClass : ILFServer
    {
        internal readonly LfServer Server;
        internal readonly bool Tls;

        internal LFServerClass(LfServer server, bool tls)
        {
            Server = server;
            Tls = tls;
        }

        public string Name { get { return Server.Name; } }
        public string LFDSAddress { get { return Server.LfdsAddress; } }
        public string LFDSRealm { get { return Server.LfdsRealm; } }

        public ILFCollection GetAllDatabases()
        {
            return new LFCollectionClass(Server.Repositories.Select(r => new LFDatabaseClass(r, null, Tls)).ToList());
        }

        public ILFDatabase GetDatabaseByName(string name)
        {
            LfRepository repo = Server.Repositories.FirstOrDefault(r => LfAcl.Same(r.Name, name));
            if (repo == null)
                throw LfError.Cr(LfError.RepositoryNotFound, "Repository not found: " + name);
            return new LFDatabaseClass(repo, null, Tls);
        }
    }

    /// <summary>A repository seen through one session; without a session only Name and Server work.</summary>
    public class LFDatabaseClass : LFDatabase
    {
        internal readonly LfRepository Repo;
        internal LFConnectionClass Conn;
        internal readonly bool Tls;

        internal LFDatabaseClass(LfRepository repo, LFConnectionClass conn, bool tls)
        {
            Repo = repo;
            Conn = conn;
            Tls = tls;
        }

        /// <summary>The session, checked to be alive.</summary>
        internal LFConnectionClass Session
        {
            get
            {
                if (Conn == null)
                    throw LfError.So(LfError.NotConnected, "The repository object is not connected to a session.");
                Conn.Check();
                return Conn;
            }
        }

        public string Name { get { return Repo.Name; } }
        public ILFServer Server { get { return new LFServerClass(Repo.Server, Tls); } }
        public LFConnection CurrentConnection { get { return Conn; } }

        public LFFolder RootFolder
        {
            get { return (LFFolder)LFEntryBase.Wrap(Repo.Root, Session); }
        }

        public ILFEntry GetEntryByID(int id)
        {
            LFConnectionClass c = Session;
            lock (LfStore.Sync)
            {
                LfNode node;
                if (!Repo.Entries.TryGetValue(id, out node))
                    throw LfError.Cr(LfError.EntryNotFound, "Entry not found: " + id);
                return LFEntryBase.Wrap(node, c);
            }
        }

        public ILFEntry GetEntryByPath(string path)
        {
            LFConnectionClass c = Session;
            lock (LfStore.Sync)
                return LFEntryBase.Wrap(Repo.Resolve(path), c);
        }

        public ILFEntry GetEntryByGUID(string guid)
        {
            LFConnectionClass c = Session;
            Guid g;
            lock (LfStore.Sync)
            {
                LfNode node = Guid.TryParse(guid, out g) ? Repo.Entries.Values.FirstOrDefault(n => n.Guid == g) : null;
                if (node == null)
                    throw LfError.Cr(LfError.EntryNotFound, "Entry not found: " + guid);
                return LFEntryBase.Wrap(node, c);
            }
        }

        /// <summary>Null when the folder has no entry of that name.</summary>
        public object GetEntryByNameAndParent(string name, LFFolder parent)
        {
            LFConnectionClass c = Session;
            LfNode folder = LFEntryBase.NodeOf(parent);
            lock (LfStore.Sync)
            {
                LfNode node = folder.Children.FirstOrDefault(n => LfAcl.Same(n.Name, (name ?? string.Empty).Trim()));
                return node == null ? null : LFEntryBase.Wrap(node, c);
            }
        }

        public ILFVolume GetVolumeByID(int id)
        {
            LfVolume v = Repo.Volumes.FirstOrDefault(x => x.Id == id);
            if (v == null)
                throw LfError.Cr(LfError.VolumeNotFound, "Volume not found: " + id);
            return new LFVolumeClass(v, Session);
        }

        public ILFVolume GetVolumeByName(string name)
        {
            LfVolume v = Repo.FindVolume(name);
            if (v == null)
                throw LfError.Cr(LfError.VolumeNotFound, "Volume not found: " + name);
            return new LFVolumeClass(v, Session);
        }

        public ILFCollection GetAllVolumesEx(Volume_Listing_Type types)
        {
            LFConnectionClass c = Session;
            return new LFCollectionClass(Repo.Volumes.Where(v => (v.Type & types) != 0).Select(v => new LFVolumeClass(v, c)).ToList());
        }

        public LFTemplate GetTemplateByID(int id)
        {
            LfTemplate t = Repo.Templates.FirstOrDefault(x => x.Id == id);
            if (t == null)
                throw LfError.Cr(LfError.TemplateNotFound, "Template not found: " + id);
            return new LFTemplateClass(t, Session.Db);
        }

        public LFTemplate GetTemplateByName(string name)
        {
            LfTemplate t = Repo.FindTemplate(name);
            if (t == null)
                throw LfError.Cr(LfError.TemplateNotFound, "Template not found: " + name);
            return new LFTemplateClass(t, Session.Db);
        }

        public ILFCollection GetAllTemplates()
        {
            LFDatabaseClass db = Session.Db;
            return new LFCollectionClass(Repo.Templates.Select(t => new LFTemplateClass(t, db)).ToList());
        }

        public ILFTemplateField GetTemplateFieldByID(int id)
        {
            LfField f = Repo.Fields.FirstOrDefault(x => x.Id == id);
            if (f == null)
                throw LfError.Cr(LfError.FieldNotFound, "Template field not found: " + id);
            return new LFTemplateFieldClass(f, Session.Db);
        }

        public ILFTemplateField GetTemplateFieldByName(string name)
        {
            return new LFTemplateFieldClass(Repo.Field(name), Session.Db);
        }

        public ILFCollection GetAllTemplateFields()
        {
            LFDatabaseClass db = Session.Db;
            return new LFCollectionClass(Repo.Fields.Select(f => new LFTemplateFieldClass(f, db)).ToList());
        }

        public ILFCollection GetAllTemplateFieldsEx(bool b)
        {
            return GetAllTemplateFields();
        }

        public ILFTag GetTagByName(string tagPath)
        {
            Session.Check();
            LfTag tag = Repo.Tags.FirstOrDefault(t => LfAcl.Same(t.Name, tagPath));
            if (tag == null)
                throw LfError.Cr(LfError.TagNotFound, "Tag not found: " + tagPath);
            return new LFTagClass(tag);
        }

        public ILFCollection GetAllLinkTypes()
        {
            Session.Check();
            return new LFCollectionClass(Repo.LinkTypes.Select(l => new LFLinkTypeClass(l)).ToList());
        }

        public ILFCollection GetAllPublicStamps()
        {
            Session.Check();
            return new LFCollectionClass(Repo.Stamps.Select(s => new LFCommonStampClass(s)).ToList());
        }

        public LFCommonStamp GetPublicStampByID(int id)
        {
            return Stamp(Repo.Stamps.FirstOrDefault(s => s.Id == id), id.ToString());
        }

        public LFCommonStamp GetPublicStampByName(string name)
        {
            return Stamp(Repo.Stamps.FirstOrDefault(s => LfAcl.Same(s.Name, name)), name);
        }

        private LFCommonStamp Stamp(LfStamp stamp, string key)
        {
            Session.Check();
            if (stamp == null)
                throw LfError.Cr(LfError.StampNotFound, "Stamp not found: " + key);
            return new LFCommonStampClass(stamp);
        }

        /// <summary>An ILFUser or ILFGroup.</summary>
        public object GetTrusteeByName(string name)
        {
            LFConnectionClass c = Session;
            LfUser user = Repo.FindUser(name);
            if (user != null)
                return new LFUserClass(user, c);
            LfGroup group = Repo.Groups.FirstOrDefault(g => g.IsNamed(name));
            if (group != null)
                return new LFGroupClass(group, c);
            throw LfError.Cr(LfError.TrusteeNotFound, "Trustee not found: " + name);
        }

        /// <summary>
        /// One property collection for the object, holding the requested properties it has.
        /// objectType is "template", "field" or "tag".
        /// </summary>
        public ILFCollection GetCustomObjectProperties(string objectType, int objectId, object propertyNames)
        {
            Session.Check();
            string type = (objectType ?? string.Empty).ToLowerInvariant();
            if (type == "template" && !Repo.Templates.Any(t => t.Id == objectId))
                throw LfError.Cr(LfError.TemplateNotFound, "Template not found: " + objectId);
            if (type == "field" && !Repo.Fields.Any(f => f.Id == objectId))
                throw LfError.Cr(LfError.FieldNotFound, "Template field not found: " + objectId);
            if (type == "tag" && !Repo.Tags.Any(t => t.Id == objectId))
                throw LfError.Cr(LfError.TagNotFound, "Tag not found: " + objectId);
            if (type != "template" && type != "field" && type != "tag")
                throw LfError.Cr(LfError.InvalidOperation, "Unknown object type: " + objectType);

            IEnumerable<string> names = propertyNames is string ? new[] { (string)propertyNames } : ((IEnumerable)propertyNames).Cast<object>().Select(o => o.ToString());
            Dictionary<string, string> props;
            Repo.CustomProperties.TryGetValue(type + ":" + objectId, out props);
            var values = new List<object>();
            foreach (string name in names)
            {
                string value;
                if (props != null && props.TryGetValue(name, out value))
                    values.Add(new LFPropertyValueClass(value));
            }
            return new LFCollectionClass(new List<object> { new LFPropertyValueCollectionClass(values) });
        }
    }

    public class LFPropertyValueCollectionClass : ILFPropertyValueCollection
    {
        private readonly List<object> values;
        internal LFPropertyValueCollectionClass(List<object> values) { this.values = values; }
        public IEnumerator GetEnumerator() { return values.GetEnumerator(); }
    }

    public class LFPropertyValueClass : ILFPropertyValue
    {
        private readonly string text;
        internal LFPropertyValueClass(string text) { this.text = text; }
        public string value { get { return text; } }
    }

    /// <summary>
    /// Formats dates and times for a culture, calendar and time zone. Names are culture names ("en-US");
    /// calendar types are CLDR ids ("gregorian", "japanese", "islamic-civil", ...).
    /// </summary>
    public class LFLocaleClass : LFLocale
    {
        private static readonly Dictionary<string, string> CalendarCultures = new Dictionary<string, string>
        {
            { "islamic-saudi", "ar-SA" }, { "islamic-civil", "ar-SA" }, { "hebrew", "he-IL" }, { "japanese", "ja-JP" },
            { "persian", "fa-IR" }, { "roc", "zh-TW" }, { "buddhist", "th-TH" }, { "gregorian", "en-US" }
        };

        private readonly CultureInfo culture;
        private readonly string timeZoneId;
        private string calendarType;
        private DateTimeFormatInfo format;
        private Calendar ownCalendar;
        private bool directionMark;

        internal LFLocaleClass(string localeName, string timeZoneId)
        {
            try
            {
                culture = string.IsNullOrEmpty(localeName) ? CultureInfo.CurrentCulture : CultureInfo.GetCultureInfo(localeName);
            }
            catch (CultureNotFoundException)
            {
                throw LfError.Cr(LfError.InvalidOperation, "Unknown locale: " + localeName);
            }
            this.timeZoneId = string.IsNullOrEmpty(timeZoneId) ? TimeZoneInfo.Local.Id : timeZoneId;
            calendarType = CalendarTypeOf(culture.Calendar);
            format = culture.DateTimeFormat;
        }

        public bool InsertDirectionMark { set { directionMark = value; } }
        public string Name { get { return culture.Name; } }
        public string TimeZoneID { get { return timeZoneId; } }

        /// <summary>
        /// Setting it formats with that calendar; when the culture does not offer it, the calendar's home
        /// culture is used with this culture's patterns and AM/PM designators; when that does not offer it
        /// either, Format writes the calendar's own year, month and day into this culture's patterns.
        /// </summary>
        public string CalendarType
        {
            get { return calendarType; }
            set
            {
                string type = string.IsNullOrEmpty(value) ? "gregorian" : value.ToLowerInvariant();
                if (!CalendarCultures.ContainsKey(type))
                    throw LfError.Cr(LfError.InvalidOperation, "Unsupported calendar type: " + value);
                Calendar calendar = NewCalendar(type);
                var dtf = (DateTimeFormatInfo)culture.DateTimeFormat.Clone();
                ownCalendar = null;
                try
                {
                    dtf.Calendar = calendar;
                }
                catch (ArgumentOutOfRangeException)
                {
                    var other = (DateTimeFormatInfo)CultureInfo.GetCultureInfo(CalendarCultures[type]).DateTimeFormat.Clone();
                    try
                    {
                        other.Calendar = calendar;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        other = (DateTimeFormatInfo)dtf.Clone();
                        ownCalendar = calendar;
                    }
                    other.ShortDatePattern = dtf.ShortDatePattern;
                    other.ShortTimePattern = dtf.ShortTimePattern;
                    other.DateSeparator = dtf.DateSeparator;
                    other.TimeSeparator = dtf.TimeSeparator;
                    other.AMDesignator = dtf.AMDesignator;
                    other.PMDesignator = dtf.PMDesignator;
                    dtf = other;
                }
                format = dtf;
                calendarType = type;
            }
        }

        public string Format(object value, Locale_Format fmt)
        {
            if (value == null)
                return string.Empty;
            DateTime date = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            string pattern = get_Pattern(fmt);
            if (ownCalendar != null)
                pattern = Regex.Replace(pattern, "'[^']*'|y+|M+|d+", m => Part(m.Value, date));
            string text = date.ToString(pattern, format);
            return directionMark && culture.TextInfo.IsRightToLeft ? "\u200F" + text : text;
        }

        public string get_Pattern(Locale_Format fmt)
        {
            switch (fmt)
            {
                case Locale_Format.LF_LCF_SHORT_DATE: return format.ShortDatePattern;
                case Locale_Format.LF_LCF_SHORT_TIME: return format.ShortTimePattern;
                default: return format.ShortDatePattern + " " + format.ShortTimePattern;
            }
        }

        // A year, month or day token of a pattern as the own calendar's number, quoted; quoted text and
        // weekday names stay as they are.
        private string Part(string token, DateTime date)
        {
            if (token[0] == '\'' || token.StartsWith("ddd"))
                return token;
            int value = token[0] == 'y' ? ownCalendar.GetYear(date) : token[0] == 'M' ? ownCalendar.GetMonth(date) : ownCalendar.GetDayOfMonth(date);
            if (token[0] == 'y' && token.Length < 3)
                value %= 100;
            return "'" + value.ToString(new string('0', token[0] == 'y' ? token.Length : Math.Min(token.Length, 2))) + "'";
        }

        private static Calendar NewCalendar(string type)
        {
            switch (type)
            {
                case "islamic-saudi": return new UmAlQuraCalendar();
                case "islamic-civil": return new HijriCalendar();
                case "hebrew": return new HebrewCalendar();
                case "japanese": return new JapaneseCalendar();
                case "persian": return new PersianCalendar();
                case "roc": return new TaiwanCalendar();
                case "buddhist": return new ThaiBuddhistCalendar();
                default: return new GregorianCalendar();
            }
        }

        private static string CalendarTypeOf(Calendar calendar)
        {
            if (calendar is UmAlQuraCalendar) return "islamic-saudi";
            if (calendar is HijriCalendar) return "islamic-civil";
            if (calendar is HebrewCalendar) return "hebrew";
            if (calendar is JapaneseCalendar) return "japanese";
            if (calendar is PersianCalendar) return "persian";
            if (calendar is TaiwanCalendar) return "roc";
            if (calendar is ThaiBuddhistCalendar) return "buddhist";
            return "gregorian";
        }
    }
}
