using System;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using System.Reflection;
using Project = Obnevio.Project;
using Obnevio.Project;
using System.Collections;
using Obnevio.Extensions;

namespace Obnevio.BatchProcessor.ComponentModel
{
    /// <summary>
    /// Base class for converting and formatting dates between calendars.
    /// </summary>
    public abstract class LfCalendar
    {
        #region Fields
        /// <summary>
        /// The type starts as "Default", but currentCalendar stays null until a type is set.
        /// </summary>
        private string currentCalendarType = SupportedCalendars.Default.ToString();
        /// <summary>
        /// This Gregorian calendar serves both Default and any key that is not found. It is the
        /// localized type, the only Gregorian one that en-US accepts on every runtime.
        /// </summary>
        private Calendar defaultCalendar = new GregorianCalendar();
        private CultureInfo lfCulture;
        private Dictionary<string, Calendar> calendarCache = new Dictionary<string, Calendar>();
        private Dictionary<string, string> calendarNames = new Dictionary<string, string>();
        private Dictionary<string, bool> calendarAvailable = new Dictionary<string, bool>();
        private Calendar currentCalendar;
        private bool initialCacheBuilt;
        private static LfCalendar currentLfCalendar;
        #endregion

        #region CalendarCultureInfo
        /// <summary>
        /// Culture that uses a given calendar with the formats of the current culture.
        /// </summary>
        protected class CalendarCultureInfo : CultureInfo
        {
            private Calendar calendar;
            /// <summary>
            /// Initializes a new instance of the <see cref="CalendarCultureInfo"/> class.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="calendar">The calendar.</param>
            public CalendarCultureInfo(string name, Calendar calendar)
                : base(name, true)
            {
                this.calendar = calendar;
                // The calendar is set first, and the current culture's formats are copied onto it
                // afterwards.
                this.DateTimeFormat.Calendar = calendar;
                // Short date and time patterns are padded to two- and four-digit fields; see
                // FixPattern and FixTimePattern.
                this.DateTimeFormat.ShortDatePattern = FixPattern(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                this.DateTimeFormat.ShortTimePattern = FixTimePattern(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);
                this.DateTimeFormat.AMDesignator = CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator;
                this.DateTimeFormat.PMDesignator = CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator;
                this.DateTimeFormat.TimeSeparator = CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;
                this.DateTimeFormat.DateSeparator = CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;
                // If an assignment throws, the assignments after it are skipped and keep their
                // en-US values.
                try
                {
                    this.DateTimeFormat.AbbreviatedDayNames = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
                    this.DateTimeFormat.AbbreviatedMonthGenitiveNames = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedMonthGenitiveNames;
                    this.DateTimeFormat.AbbreviatedMonthNames = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedMonthNames;
                    this.DateTimeFormat.CalendarWeekRule = CultureInfo.CurrentCulture.DateTimeFormat.CalendarWeekRule;
                    this.DateTimeFormat.DayNames = CultureInfo.CurrentCulture.DateTimeFormat.DayNames;
                    this.DateTimeFormat.FirstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                    this.DateTimeFormat.FullDateTimePattern = CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                    this.DateTimeFormat.LongDatePattern = CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern;
                    this.DateTimeFormat.LongTimePattern = CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
                    this.DateTimeFormat.MonthDayPattern = CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern;
                    this.DateTimeFormat.MonthGenitiveNames = CultureInfo.CurrentCulture.DateTimeFormat.MonthGenitiveNames;
                    this.DateTimeFormat.MonthNames = CultureInfo.CurrentCulture.DateTimeFormat.MonthNames;
                    this.DateTimeFormat.ShortestDayNames = CultureInfo.CurrentCulture.DateTimeFormat.ShortestDayNames;
                    this.DateTimeFormat.YearMonthPattern = CultureInfo.CurrentCulture.DateTimeFormat.YearMonthPattern;
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Gets the calendar.
            /// </summary>
            /// <value></value>
            /// <returns>The calendar.</returns>
            public override Calendar Calendar
            {
                get
                {
                    return calendar;
                }
            }

            /// <summary>
            /// Fixes the time pattern.
            /// </summary>
            /// <param name="pattern">The pattern.</param>
            /// <returns></returns>
            protected string FixTimePattern(string pattern)
            {
                if (pattern.Contains("h") && !pattern.Contains("hh"))
                {
                    // Every occurrence is replaced. For example, "h:m tt" becomes "hh:mm tt" after
                    // the m step.
                    pattern = pattern.Replace("h", "hh");
                }
                if (pattern.Contains("H") && !pattern.Contains("HH"))
                {
                    pattern = pattern.Replace("H", "HH");
                }
                if (pattern.Contains("m") && !pattern.Contains("mm"))
                {
                    pattern = pattern.Replace("m", "mm");
                }
                if (pattern.Contains("s") && !pattern.Contains("ss"))
                {
                    pattern = pattern.Replace("s", "ss");
                }
                return pattern;
            }

            /// <summary>
            /// Fixes the pattern.
            /// </summary>
            /// <param name="pattern">The pattern.</param>
            /// <returns></returns>
            protected string FixPattern(string pattern)
            {
                // For example, "M/d/yy" becomes "MM/dd/yyyy".
                if (pattern.Contains("YY") && !pattern.Contains("YYYY"))
                {
                    pattern = pattern.Replace("YY", "YYYY");
                }
                if (pattern.Contains("yy") && !pattern.Contains("yyyy"))
                {
                    pattern = pattern.Replace("yy", "yyyy");
                }
                if (pattern.Contains("M") && !pattern.Contains("MM"))
                {
                    pattern = pattern.Replace("M", "MM");
                }
                if (pattern.Contains("d") && !pattern.Contains("dd"))
                {
                    pattern = pattern.Replace("d", "dd");
                }
                return pattern;
            }
        }

        #endregion CalendarCultureInfo

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="LfCalendar"/> class.
        /// </summary>
        public LfCalendar()
        {
            // The culture is built on en-US with the Gregorian default before the cache is filled.
            lfCulture = new LfCalendar.CalendarCultureInfo("en-US", defaultCalendar);

            //cache calendars so as to speedup conversion calls.
            BuildCache();
        }
        #endregion constructor


        /// <summary>
        /// Converts the date string.
        /// </summary>
        /// <param name="value">The date string value to convert.</param>
        /// <param name="convertFromCalendar">The calendar to convert from.</param>
        /// <param name="convertToCalendar">The calendar to convert to.</param>
        /// <returns>A date string that has been converted to the convertToCalendar.</returns>
        public abstract string ConvertDateString(string value, Calendar convertFromCalendar, Calendar convertToCalendar);

        /// <summary>
        /// Gets the LF culture.
        /// </summary>
        /// <returns></returns>
        public virtual CultureInfo LFCulture
        {
            get
            {
                return lfCulture;
            }
        }

        /// <summary>
        /// Currently supported calendars.
        /// </summary>
        public enum SupportedCalendars
        {
            #region SupportedCalendars
            /// <summary>
            /// Default Calendar - GregorianCalendar
            /// </summary>
            [DisplayName("Default")]
            Default,
            /// <summary>
            /// Gregorian Calendar 
            /// </summary>
            [DisplayName("Gregorian")]
            Gregorian = Default,
            /// <summary>
            /// Hijri Calendar
            /// </summary>
            [DisplayName("Hijri")]
            Hijri,
            /// <summary>
            /// UmAlQura Calendar
            /// </summary>
            [DisplayName("UmAlQura")]
            UmAlQura,
            /// <summary>
            /// Julian Calendar not supported
            /// </summary>
            [DisplayName("Julian")]
            [Browsable(false)]
            Julian,
            /// <summary>
            /// Hebrew Calendar
            /// </summary>
            [DisplayName("Hebrew")]
            Hebrew,
            /// <summary>
            /// Japanese Calendar not supported
            /// </summary>
            [DisplayName("Japanese")]
            [Browsable(false)]
            Japanese,
            /// <summary>
            /// Korean Calendar not supported
            /// </summary>
            [DisplayName("Korean")]
            [Browsable(false)]
            Korean,
            /// <summary>
            /// Persian Calendar not supported
            /// </summary>
            [DisplayName("Persian")]
            [Browsable(false)]
            Persian,
            /// <summary>
            /// Taiwan Calendar
            /// </summary>
            [DisplayName("Taiwan")]
            Taiwan,
            /// <summary>
            /// ThaiBuddist Calendar
            /// </summary>
            [DisplayName("Thai Buddhist")]
            ThaiBuddist,
            /// <summary>
            /// Japanese Lunisolar Calendar not supported
            /// </summary>
            [DisplayName("Japanese LuniSolar")]
            [Browsable(false)]
            JapaneseLuniSolar,
            /// <summary>
            /// Korean Lunisolar Calendar not supported
            /// </summary>
            [DisplayName("Korean LuniSolar")]
            [Browsable(false)]
            KoreanLuniSolar,
            /// <summary>
            /// Taiwan Lunisolar Calendar not supported
            /// </summary>
            [DisplayName("Taiwan LuniSolar")]
            [Browsable(false)]
            TaiwanLuniSolar,
            /// <summary>
            /// Chinese Lunisolar Calendar not supported
            /// </summary>
            [DisplayName("Chinese Lunisolar")]
            [Browsable(false)]
            ChineseLuniSolar,
            /// <summary>
            /// The calendar value was not found in the default set of supported calendar.
            /// </summary>
            [DisplayName("Custom Type")]
            [Browsable(false)]
            Custom = 1000,
            #endregion SupportedCalendars
        };

        /// <summary>
        /// Gets all calendars.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> AllCalendars
        {
            get
            {
                // The cache is filled on first use; later calls do nothing.
                BuildCache();
                return calendarCache.Keys;
            }
        }
        /// <summary>
        /// Gets the culture.
        /// </summary>
        /// <returns></returns>
        public CultureInfo Culture
        {
            get
            {
                try
                {
                    // Each access copies the current culture's patterns back, replacing the padded
                    // patterns set in the constructor.
                    lfCulture.DateTimeFormat.ShortDatePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                    lfCulture.DateTimeFormat.LongDatePattern = CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern;
                    lfCulture.DateTimeFormat.ShortTimePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
                    lfCulture.DateTimeFormat.LongTimePattern = CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
                    lfCulture.DateTimeFormat.PMDesignator = CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator;
                    lfCulture.DateTimeFormat.AMDesignator = CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator;
                }
                catch
                {
                }

                return lfCulture;
            }
        }

        /// <summary>
        /// Gets or sets the current calendar.
        /// </summary>
        /// <value>The type of the current calendar.</value>
        public string CurrentCalendarType
        {
            get { return currentCalendarType; }
            set { SetCurrentCalendarType(value); }
        }

        /// <summary>
        /// Gets the type of the current calendar.
        /// </summary>
        /// <returns></returns>
        public SupportedCalendars GetCurrentCalendarType()
        {
            SupportedCalendars calendar = SupportedCalendars.Default;
            string currentType = currentCalendarType;
            try
            {
                // Enum.Parse is case sensitive and also accepts numeric strings. Any name it
                // cannot parse becomes Custom.
                calendar = (SupportedCalendars)Enum.Parse(typeof(SupportedCalendars), currentType);
            }
            catch (ArgumentException)
            {
                calendar = SupportedCalendars.Custom;
            }
            return calendar;
        }
        /// <summary>
        /// Sets the type of the current calendar.
        /// </summary>
        /// <value>The type of the current calendar.</value>
        public void SetCurrentCalendarType(SupportedCalendars type)
        {
            // This goes through the property setter, so the calendar is resolved and
            // CalendarChanged is raised.
            CurrentCalendarType = type.ToString();
        }

        /// <summary>
        /// Gets the current calendar.
        /// </summary>
        /// <returns></returns>
        public Calendar CurrentCalendar
        {
            get
            {
                return currentCalendar;
            }
        }

        /// <summary>
        /// Gets the calendar.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public Calendar GetCalendar(SupportedCalendars key)
        {
            return GetCalendar(key.ToString());
        }

        /// <summary>
        /// Gets the calendar.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public Calendar GetCalendar(string key)
        {
            // A key that is not in the cache falls back to the default Gregorian calendar.
            if (calendarCache.ContainsKey(key))
            {
                return calendarCache[key];
            }

            //if the calendar key does not exist revert to default
            return defaultCalendar;
        }

        /// <summary>
        /// Sets the calendar.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="calendar">The calendar.</param>
        public void SetCalendar(string key, Calendar calendar)
        {
            calendarCache[key] = calendar;
        }

        /// <summary>
        /// Sets the calendar.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="calendar">The calendar.</param>
        public void SetCalendar(SupportedCalendars key, Calendar calendar)
        {
            SetCalendar(key.ToString(), calendar);
        }

        /// <summary>
        /// Determines whether [is calendar available] [the specified key].
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public bool IsCalendarAvailable(SupportedCalendars key)
        {
            return IsCalendarAvaliable(key.ToString());
        }

        /// <summary>
        /// Determines whether [is calendar avaliable] [the specified key].
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public bool IsCalendarAvaliable(string key)
        {
            return (calendarAvailable.ContainsKey(key) && calendarAvailable[key]);
        }

        /// <summary>
        /// Sets the calendar available.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="available">if set to <c>true</c> [available].</param>
        public void SetCalendarAvailable(SupportedCalendars key, bool available)
        {
            SetCalendarAvailable(key.ToString(), available);
        }

        /// <summary>
        /// Sets the calendar available.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="available">if set to <c>true</c> [available].</param>
        public void SetCalendarAvailable(string key, bool available)
        {
            // A key is marked available only if a calendar is already cached for it, so call
            // SetCalendar before this.
            calendarAvailable[key] = available & calendarCache.ContainsKey(key);
        }

        /// <summary>
        /// Gets the name of the calendar.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public string GetCalendarName(SupportedCalendars key)
        {
            return GetCalendarName(key.ToString());
        }

        /// <summary>
        /// Gets the name of the calendar.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public string GetCalendarName(string key)
        {
            if (calendarNames.ContainsKey(key))
            {
                return calendarNames[key];
            }
            else
            {
                // A key with no stored name is returned as its own name.
                return key;
            }
        }

        /// <summary>
        /// Sets the name of the calendar.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        public void SetCalendarName(string key, string name)
        {
            calendarNames[key] = name;
        }

        /// <summary>
        /// Sets the name of the calendar.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        public void SetCalendarName(SupportedCalendars key, string name)
        {
            SetCalendarName(key.ToString(), name);
        }

        /// <summary>
        /// Converts the date string to the CurrentCalendar.
        /// </summary>
        /// <param name="date">A date string in the convertFromType.</param>
        /// <param name="convertFromType">The calendar to be converted from.</param>
        /// <param name="convertToType">Type of the convert to.</param>
        /// <returns>A date string that is formatted for the current calendar</returns>
        public string ConvertDateString(string date, string convertFromType, SupportedCalendars convertToType)
        {
            return ConvertDateString(date, convertFromType, convertToType.ToString());
        }

        /// <summary>
        /// Converts the date string to the CurrentCalendar.
        /// </summary>
        /// <param name="date">A date string in the convertFromType.</param>
        /// <param name="convertFromType">The calendar to be converted from.</param>
        /// <param name="convertToType">Type of the convert to.</param>
        /// <returns>A date string that is formatted for the current calendar</returns>
        public string ConvertDateString(string date, SupportedCalendars convertFromType, string convertToType)
        {
            return ConvertDateString(date, convertFromType.ToString(), convertToType);
        }

        /// <summary>
        /// Converts the date string to the CurrentCalendar.
        /// </summary>
        /// <param name="date">A date string in the convertFromType.</param>
        /// <param name="convertFromType">The calendar to be converted from.</param>
        /// <param name="convertToType">Type of the convert to.</param>
        /// <returns>A date string that is formatted for the current calendar</returns>
        public string ConvertDateString(string date, SupportedCalendars convertFromType, SupportedCalendars convertToType)
        {

            return ConvertDateString(date, convertFromType.ToString(), convertToType.ToString());
        }

        /// <summary>
        /// Converts the date string to the CurrentCalendar.
        /// </summary>
        /// <param name="date">A date string in the convertFromType.</param>
        /// <param name="convertFromType">The calendar to be converted from.</param>
        /// <param name="convertToType">Type of the convert to.</param>
        /// <returns></returns>
        public string ConvertDateString(string date, string convertFromType, string convertToType)
        {
            // When both types are the same, the date is only reformatted. A time of exactly
            // midnight gives the short date only, and an unparsable string is returned unchanged.
            if (convertFromType == convertToType)
            {
                DateTime asTwentyFourHourTime;
                if (DateTime.TryParse(date, this.lfCulture, DateTimeStyles.None, out asTwentyFourHourTime))
                {
                    if (asTwentyFourHourTime.Hour == 0 && asTwentyFourHourTime.Minute == 0 && asTwentyFourHourTime.Second == 0 && asTwentyFourHourTime.Millisecond == 0)
                    {
                        return asTwentyFourHourTime.ToString(lfCulture.DateTimeFormat.ShortDatePattern, lfCulture);
                    }
                    return asTwentyFourHourTime.ToString(lfCulture);
                }
                return date;
            }

            // Type names that are not in the cache resolve to the default Gregorian calendar.
            Calendar convertFromCalendar = GetCalendar(convertFromType);
            Calendar convertToCalendar = GetCalendar(convertToType);

            return ConvertDateString(date, convertFromCalendar, convertToCalendar);
        }

        /// <summary>
        /// Gets the calendar type specific DateTime.Now object
        /// </summary>
        /// <returns></returns>
        public DateTime CurrentCalendarNow
        {
            get
            {
                string now = DateTime.Now.ToString(lfCulture);

                // Now is formatted with lfCulture, converted from Gregorian, then parsed back with
                // lfCulture.
                return DateTime.Parse(ConvertDateString(now, defaultCalendar, CurrentCalendar), lfCulture);
            }
        }
        /// <summary>
        /// Gets the converts the date.
        /// </summary>
        /// <returns></returns>
        public string CurrentCalendarDateTimeNow
        {
            get
            {
                string now = DateTime.Now.ToString(lfCulture);
                return ConvertDateString(now, defaultCalendar, CurrentCalendar);
            }
        }

        /// <summary>
        /// Gets the calendar DateTime.Now object
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public DateTime GetNow(string key)
        {
            Calendar calendar = GetCalendar(key);

            // GetCalendar falls back to the default calendar, so null appears here only if null
            // was stored with SetCalendar.
            if (calendar != null)
            {
                string now = DateTime.Now.ToString(lfCulture);

                return DateTime.Parse(ConvertDateString(now, defaultCalendar, calendar), lfCulture);
            }

            return DateTime.Now;
        }

        /// <summary>
        /// Gets the calendar DateTime.Now object
        /// </summary>
        /// <param name="calendar"></param>
        /// <returns></returns>
        public DateTime GetNow(SupportedCalendars calendar)
        {
            return GetNow(calendar.ToString());
        }

        /// <summary>
        /// Converts the time to the current calendar pattern
        /// </summary>
        /// <param name="value">DateTime string</param>
        /// <returns>The date converted using the current calendar</returns>
        public object FormatTimeString(string value)
        {
            try
            {
                DateTime tempValue;
                // The value is parsed with the current culture and written with lfCulture's short
                // time pattern. Unparsable input is returned unchanged.
                if (DateTime.TryParse(value, out tempValue))
                {
                    return tempValue.ToString(lfCulture.DateTimeFormat.ShortTimePattern, lfCulture);
                }
            }
            catch (Exception e)
            {
                // An exception is shown to the user, and the original value is still returned.
                BaseProject.ShowErrorMessage(e, true);
            }
            return value;
        }

        /// <summary>
        /// Converts the date string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="convertFromCulture">The convert from culture.</param>
        /// <param name="convertToCulture">The convert to culture.</param>
        /// <returns></returns>
        public string ConvertDateString(string value, CultureInfo convertFromCulture, CultureInfo convertToCulture)
        {
            return ConvertDateString(value, convertFromCulture.Calendar, convertToCulture.Calendar);
        }

        /// <summary>
        /// Formats the date as a short date of this calendar's culture; null means now.
        /// </summary>
        public abstract string GetDateAsString(DateTime? date);

        /// <summary>
        /// Formats the time as a short time of this calendar's culture; null means now.
        /// </summary>
        public abstract string GetTimeAsString(DateTime? time);

        /// <summary>
        /// Formats the date and time as short date and short time; null means now.
        /// </summary>
        public abstract string GetDateTimeAsString(DateTime? dateTime);

        /// <summary>
        /// Gets the input mask of a short date.
        /// </summary>
        public abstract string GetDateMask();

        /// <summary>
        /// Gets the input mask of a short time.
        /// </summary>
        public abstract string GetTimeMask();

        /// <summary>
        /// Gets the input mask of a short date and time.
        /// </summary>
        public abstract string GetDateTimeMask();

        /// <summary>
        /// Converts a short date of the current culture to the target locale and calendar type
        /// (repository names such as "gregorian" or "hebrew").
        /// </summary>
        public abstract string ConvertDateString(string date, string targetCalendarType, string targetLocaleName, string targetTimeZoneId);

        /// <summary>
        /// Converts a short date and time of the current culture to the target locale and calendar type.
        /// </summary>
        public abstract string ConvertDateTimeString(string dateTime, string targetCalendarType, string targetLocaleName, string targetTimeZoneId);

        /// <summary>
        /// Converts a short time of the current culture to the target locale and calendar type.
        /// </summary>
        public abstract string ConvertTimeString(string time, string targetCalendarType, string targetLocaleName, string targetTimeZoneId);

        /// <summary>
        /// True when the current culture, calendar type and time zone are the ones given.
        /// </summary>
        public abstract bool IsSameCalendar(string localeName, string calendarType, string timeZoneId);

        #region events
        /// <summary>
        /// Occurs when [calendar changed].
        /// </summary>
        public event EventHandler<ChangedEventArgs<string>> CalendarChanged;
        /// <summary>
        /// Called when [calendar changed].
        /// </summary>
        /// <param name="oldType">The old type.</param>
        /// <param name="newType">The new type.</param>
        private void OnCalendarChanged(string oldType, string newType)
        {
            if (CalendarChanged != null)
            {
                CalendarChanged(this.CurrentCalendar, new ChangedEventArgs<string>(oldType, newType));
            }

        }
        #endregion events

        #region private
        /// <summary>
        /// Sets the type of the current calendar.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetCurrentCalendarType(string value)
        {
            // The check also runs when currentCalendar is null, so the first assignment of
            // "Default" still resolves the calendar and raises the event.
            if (value != currentCalendarType || currentCalendar == null)
            {
                string oldValue = currentCalendarType;
                // An unknown type resolves to the default calendar, but the given type string is
                // still kept.
                currentCalendar = GetCalendar(value);
                currentCalendarType = value;
                OnCalendarChanged(oldValue, currentCalendarType);
            }
        }

        /// <summary>
        /// Gets the current calendar.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private Calendar GetCurrentCalendar(SupportedCalendars value)
        {
            string key = value.ToString();
            if (calendarCache.ContainsKey(key))
            {
                return calendarCache[key];
            }

            //fall back to buildcache
            BuildCache();
            // After the cache is built, the lookup is retried.
            return GetCurrentCalendar(value);
        }

        /// <summary>
        /// Builds the cache.
        /// </summary>
        private void BuildCache()
        {
            // The cache is built once. Later calls leave calendars set through SetCalendar in
            // place.
            if (!initialCacheBuilt)
            {
                Type supportedCalendarType = typeof(SupportedCalendars);
                foreach (SupportedCalendars calendarType in Enum.GetValues(supportedCalendarType))
                {
                    string key = calendarType.ToString();
                    calendarCache[key] = CreateDefaultCalendar(calendarType);
                    calendarAvailable[key] = true;

                    // The display name defaults to the key until a DisplayName attribute replaces
                    // it.
                    calendarNames[key] = key;
                    FieldInfo fieldInfo = supportedCalendarType.GetField(key);
                    object[] attributes = fieldInfo.GetCustomAttributes(typeof(DisplayNameAttribute), true);
                    if (attributes.Length > 0)
                    {
                        calendarNames[key] = ((DisplayNameAttribute)attributes[0]).DisplayName;
                    }
                    attributes = fieldInfo.GetCustomAttributes(typeof(BrowsableAttribute), true);
                    if (attributes.Length > 0)
                    {
                        // Availability takes the Browsable flag, so members marked
                        // Browsable(false) become unavailable. Members without the attribute stay
                        // available.
                        calendarAvailable[key] = ((BrowsableAttribute)attributes[0]).Browsable;
                    }
                }

                initialCacheBuilt = true;
            }
        }

        /// <summary>
        /// Creates the default calendar.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private Calendar CreateDefaultCalendar(SupportedCalendars value)
        {
            switch (value)
            {
                case SupportedCalendars.Hijri:
                    return new HijriCalendar();
                case SupportedCalendars.UmAlQura:
                    return new UmAlQuraCalendar();
                case SupportedCalendars.Julian:
                    return new JulianCalendar();
                case SupportedCalendars.Hebrew:
                    return new HebrewCalendar();
                case SupportedCalendars.Japanese:
                    return new JapaneseCalendar();
                case SupportedCalendars.Korean:
                    return new KoreanCalendar();
                case SupportedCalendars.Persian:
                    return new PersianCalendar();
                case SupportedCalendars.Taiwan:
                    return new TaiwanCalendar();
                case SupportedCalendars.ThaiBuddist:
                    return new ThaiBuddhistCalendar();
                case SupportedCalendars.JapaneseLuniSolar:
                    return new JapaneseLunisolarCalendar();
                case SupportedCalendars.KoreanLuniSolar:
                    return new KoreanLunisolarCalendar();
                case SupportedCalendars.TaiwanLuniSolar:
                    return new TaiwanLunisolarCalendar();
                case SupportedCalendars.ChineseLuniSolar:
                    return new ChineseLunisolarCalendar();
                case SupportedCalendars.Default:
                default:
                    // Default and Custom both share the single default calendar instance.
                    return defaultCalendar;
            }
        }

        /// <summary>
        /// Gets the type of the supported calendar.
        /// </summary>
        /// <param name="calendar">The calendar.</param>
        /// <returns></returns>
        protected SupportedCalendars GetSupportedCalendar(Calendar calendar)
        {
            // Matching is by exact type name, so a subclass of one of these calendars maps to
            // Default.
            string type = calendar.GetType().Name;
            if (type == "HijriCalendar")
            {
                return SupportedCalendars.Hijri;
            }
            else if (type == "HebrewCalendar")
            {
                return SupportedCalendars.Hebrew;
            }
            else if (type == "JapaneseCalendar")
            {
                return SupportedCalendars.Japanese;
            }
            else if (type == "ThaiBuddhistCalendar")
            {
                return SupportedCalendars.ThaiBuddist;
            }
            else if (type == "UmAlQuraCalendar")
            {
                return SupportedCalendars.UmAlQura;
            }
            else if (type == "TaiwanCalendar")
            {
                return SupportedCalendars.Taiwan;
            }
            else
            {
                return SupportedCalendars.Default;
            }
        }

        /// <summary>
        /// Gets the name of the LFSO calendar.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        protected string GetLFSOCalendarName(SupportedCalendars value)
        {
            switch (value)
            {
                case SupportedCalendars.Hijri:
                    //kuwait is islamic-kuwaiti
                    const string ISLAMIC_KUWAIT_LOCALE = "KW";
                    const string ISLAMIC_LOCALE = "islamic-fatimid";
                    const string ISLAMIC_CIVIL = "islamic-civil";
                    // The Hijri variant depends on the machine's current region: KW, IN/PK, or any
                    // other region.
                    string locale = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
                    if (locale == ISLAMIC_KUWAIT_LOCALE)
                    {
                        return "islamic-kuwaiti";
                    }
                    else if (locale == "IN" || locale == "PK")
                    {
                        //india and pakistan use islamic-fatimid instead of civil
                        return ISLAMIC_LOCALE;
                    }
                    else
                    {
                        return ISLAMIC_CIVIL;
                    }
                case SupportedCalendars.UmAlQura:
                    return "islamic-saudi";
                case SupportedCalendars.Hebrew:
                    return "hebrew";
                case SupportedCalendars.Japanese:
                    return "japanese";
                case SupportedCalendars.Taiwan:
                    return "roc";
                case SupportedCalendars.ThaiBuddist:
                    return "buddhist";
                default:
                    // Any calendar not listed above maps to gregorian.
                    return "gregorian";
            }
        }

        #endregion private

        /// <summary>
        /// Gets the current Lf calendar.
        /// </summary>
        /// <value>The current LF calendar.</value>
        public static LfCalendar CurrentLfCalendar
        {
            get { return currentLfCalendar; }
            set { currentLfCalendar = value; }
        }
    }
}
