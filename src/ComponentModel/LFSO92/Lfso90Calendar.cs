using System;
using System.Globalization;
using System.Windows.Forms;
using LFSO110Lib;
using Obnevio.BatchProcessor.Utils;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    /// <summary>
    /// Locale-aware date and time formatting and conversion through the LFSO locale object. Every
    /// constructor registers the new instance as LfCalendar.CurrentLfCalendar, so the last one
    /// built becomes the shared calendar.
    /// </summary>
    public class Lfso90Calendar : LfCalendar
    {
        LFLocale locale;
        LFDatabase connection;
        LFApplication app = new LFApplicationClass();

        /// <summary>
        /// Sets up the calendar applet by loading passed in parameters
        /// </summary>
        /// <param name="connection">The repository connection</param>
        public Lfso90Calendar(LFDatabase connection)
        {
            if (null != connection)
            {
                this.connection = connection;
                locale = connection.CurrentConnection.Locale;
                // Direction marks are turned on for every locale this class builds, so
                // right-to-left output matches across all paths.
                locale.InsertDirectionMark = true;
            }
            //static clear basically the current locale
            LfCalendar.CurrentLfCalendar = this;
        }

        /// <summary>
        /// Default constructor for eCalendar control
        /// Usefull for when the control is being used in other cases where
        /// a connection doesn't exist at initialization.
        /// </summary>
        public Lfso90Calendar()
        {
            //static clear basically the current locale
            LfCalendar.CurrentLfCalendar = this;
        }

        public Lfso90Calendar(string locale, string timeZoneId)
        {
            // With this constructor the connection field stays null.
            this.locale = new LFApplication().GetLocale(locale, timeZoneId);
            this.locale.InsertDirectionMark = true;

            //static clear basically the current locale
            LfCalendar.CurrentLfCalendar = this;
        }

        //Property throws if connection is null
        private LFConnection Connection
        {
            get
            {
                // Throws when the instance was built without a database.
                return connection.CurrentConnection;
            }
        }

        //Returns the locale object from the current LFConnection. In case using
        //this control in a UI without connection. Default to English.
        private LFLocale Locale
        {
            get
            {
                // Built lazily only when no connection locale was given; this is the only path
                // that copies the current culture's calendar into the locale.
                if (null == locale)
                {
                    locale = new LFApplication().GetLocale("", "");
                    locale.InsertDirectionMark = true;
                    SetCalendar(locale);
                }

                return locale;
            }
        }
        private void SetCalendar(LFLocale theLocale)
        {
            Calendar calendar = System.Globalization.CultureInfo.CurrentCulture.Calendar;
            // The order of these checks matters: UmAlQuraCalendar is tested before HijriCalendar.
            // Any calendar not listed leaves the locale's own calendar type unchanged.
            if (calendar is UmAlQuraCalendar)
                theLocale.CalendarType = "islamic-saudi";
            else if (calendar is HijriCalendar)
                theLocale.CalendarType = "islamic-civil";
            else if (calendar is ChineseLunisolarCalendar)
                theLocale.CalendarType = "chinese";
            else if (calendar is HebrewCalendar)
                theLocale.CalendarType = "hebrew";
            else if (calendar is JapaneseCalendar)
                theLocale.CalendarType = "japanese";
            else if (calendar is PersianCalendar)
                theLocale.CalendarType = "persian";
            else if (calendar is TaiwanCalendar)
                theLocale.CalendarType = "roc";
            else if (calendar is ThaiBuddhistCalendar)
                theLocale.CalendarType = "buddhist";
        }
        /// <summary>
        /// Formats the date into a Obnevio readable string using Locale
        /// provided in constructor. 
        /// 
        /// If no date is provided then the 'Now' date will be used,
        /// </summary>
        /// <param name="date">Date you wish to format in the provided Locale</param>
        /// <returns>Fomratted string date value</returns>
        public override string GetDateAsString(DateTime? date)
        {
            if (date == null)
            {
                // A null value means the current local time, not UTC.
                date = System.DateTime.Now;
            }

            return Locale.Format(date, Locale_Format.LF_LCF_SHORT_DATE);
        }


        /// <summary>
        /// Formats the time into a Obnevio readable string using Locale
        /// provided in constructor.
        /// 
        /// If no time is provided then the 'Now' date will be used,
        /// </summary>
        /// <param name="time">Time you wish to format in the provided Locale</param>
        /// <returns>Fomratted string time value</returns>
        public override string GetTimeAsString(DateTime? time)
        {
            if (time == null)
            {
                time = System.DateTime.Now;
            }

            return Locale.Format(time, Locale_Format.LF_LCF_SHORT_TIME);
        }

        /// <summary>
        /// Formats the date and time into a Obnevio readable string using Locale
        /// provided in constructor. 
        /// 
        /// If no date is provided then the 'Now' date will be used,
        /// </summary>
        /// <param name="date">Date you wish to format in the provided Locale</param>
        /// <returns>Fomratted string date value</returns>
        public override string GetDateTimeAsString(DateTime? dateTime)
        {
            if (dateTime == null)
            {
                dateTime = System.DateTime.Now;
            }
            return Locale.Format(dateTime, Locale_Format.LF_LCF_SHORT_DATE_TIME);
        }

        public override string GetDateMask()
        {
            return DateTimeUtility.MakeDateMask(Locale.get_Pattern(Locale_Format.LF_LCF_SHORT_DATE));
        }

        public override string GetTimeMask()
        {
            return DateTimeUtility.MakeTimeMask(Locale.get_Pattern(Locale_Format.LF_LCF_SHORT_TIME));
        }

        public override string GetDateTimeMask()
        {
            return DateTimeUtility.MakeDateTimeMask(Locale.get_Pattern(Locale_Format.LF_LCF_SHORT_DATE_TIME));
        }

        public override string ConvertDateString(string value, Calendar convertFromCalendar, Calendar convertToCalendar)
        {
            DateTime dateTime;

            // Both calendar arguments are unused; the value is parsed with the current culture and
            // reformatted as a short date, and an unparseable value gives an empty string.
            if (DateTime.TryParse(value, out dateTime))
            {
                return GetDateAsString(dateTime);
            }
            return string.Empty;
        }

        /// <summary>
        /// Converts a date formatted to one locale and calendar to another.
        /// Uses Obnevio COM calls
        /// </summary>
        /// <param name="date">The date to be converted</param>
        /// <param name="targetCalendarType">An LfCalendar type, islamic, gregorian, etc</param>
        /// <param name="targetLocaleName">The locale name, eg en-US, fr-FR</param>
        /// <param name="targetTimeZoneId">The time zone for the calendar</param>
        /// <returns>The date formatted with the new locale and calendar</returns>
        public override string ConvertDateString(string date, string targetCalendarType, string targetLocaleName, string targetTimeZoneId)
        {
            try
            {
                // Time zone is not compared here, so with matching locale and calendar the text
                // comes back as it was, even when the target zone differs.
                if ((String.Compare(Locale.Name, targetLocaleName, true) == 0) &&
                    (String.Compare(Locale.CalendarType, targetCalendarType, true) == 0))
                {
                    // the date is already in the right calendar and locale
                    return date;
                }

                DateTime theDate;
                // Input is read with the current thread culture, not the instance locale, so dates
                // must already be in that culture's format.
                if (DateTimeUtility.TryParse(date, CultureInfo.CurrentCulture, DateTimeStyles.None, out theDate))
                {
                    LFLocale newLocale = new LFApplication().GetLocale(targetLocaleName, targetTimeZoneId);
                    newLocale.InsertDirectionMark = true;
                    // The calendar is set after GetLocale, so it replaces whatever default
                    // calendar the target locale carries.
                    newLocale.CalendarType = targetCalendarType;
                    return newLocale.Format(theDate, Locale_Format.LF_LCF_SHORT_DATE);
                }
            }
            catch (Exception)
            {
                // ignore warnings, just return what was passed in
            }
            // Returned unchanged when parsing fails or any step throws.
            return date;
        }

        /// <summary>
        /// Converts a date and time formatted to one locale and calendar to another.
        /// Uses Obnevio COM calls
        /// </summary>
        /// <param name="dateTime">The date and time to be converted</param>
        /// <param name="targetCalendarType">An LfCalendar type, islamic, gregorian, etc</param>
        /// <param name="targetLocaleName">The locale name, eg en-US, fr-FR</param>
        /// <param name="targetTimeZoneId">The time zone for the calendar</param>
        /// <returns>The datet imeformatted with the new locale and calendar</returns>
        public override string ConvertDateTimeString(string dateTime, string targetCalendarType, string targetLocaleName, string targetTimeZoneId)
        {
            try
            {
                if ((String.Compare(Locale.Name, targetLocaleName, true) == 0) &&
                    (String.Compare(Locale.CalendarType, targetCalendarType, true) == 0))
                {
                    // the date is already in the right calendar and locale
                    return dateTime;
                }

                DateTime theDateTime;
                if (DateTimeUtility.TryParse(dateTime, CultureInfo.CurrentCulture, DateTimeStyles.None, out theDateTime))
                {
                    LFLocale newLocale = new LFApplication().GetLocale(targetLocaleName, targetTimeZoneId);
                    newLocale.InsertDirectionMark = true;
                    newLocale.CalendarType = targetCalendarType;
                    return newLocale.Format(theDateTime, Locale_Format.LF_LCF_SHORT_DATE_TIME);
                }
            }
            catch (Exception)
            {
                // ignore warnings, just return what was passed in
            }
            return dateTime;
        }

        /// <summary>
        /// Converts a time formatted to one locale and calendar to another.
        /// Uses Obnevio COM calls
        /// </summary>
        /// <param name="time">The time to be converted</param>
        /// <param name="targetCalendarType">An LfCalendar type, islamic, gregorian, etc</param>
        /// <param name="targetLocaleName">The locale name, eg en-US, fr-FR</param>
        /// <param name="targetTimeZoneId">The time zone for the calendar</param>
        /// <returns>The datet imeformatted with the new locale and calendar</returns>
        public override string ConvertTimeString(string time, string targetCalendarType, string targetLocaleName, string targetTimeZoneId)
        {
            try
            {
                if ((String.Compare(Locale.Name, targetLocaleName, true) == 0) &&
                    (String.Compare(Locale.CalendarType, targetCalendarType, true) == 0))
                {
                    // the date is already in the right calendar and locale
                    return time;
                }

                DateTime theTime;
                if (DateTimeUtility.TryParse(time, CultureInfo.CurrentCulture, DateTimeStyles.None, out theTime))
                {
                    LFLocale newLocale = new LFApplication().GetLocale(targetLocaleName, targetTimeZoneId);
                    newLocale.InsertDirectionMark = true;
                    newLocale.CalendarType = targetCalendarType;
                    return newLocale.Format(theTime, Locale_Format.LF_LCF_SHORT_TIME);
                }
            }
            catch (Exception)
            {
                // ignore warnings, just return what was passed in
            }
            return time;
        }

        /// <summary>
        /// Evaluates the date using a targeted calendar and locale. Uses Obnevio COM
        /// calls for comparison.
        /// </summary>
        /// <param name="localeName">The locale name, eg en-US, fr-FR</param>
        /// <param name="calendarType">An LfCalendar type, islamic, gregorian, etc</param>
        /// <param name="timeZoneId">The time zone for the calendar</param>
        /// <returns>True if the dates formatted with the locale and calendar are the same, false otherwise</returns>
        public override bool IsSameCalendar(string localeName, string calendarType, string timeZoneId)
        {
            // Unlike the Convert methods, this also requires the time zone to match; all three
            // comparisons ignore case.
            if ((String.Compare(Locale.Name, localeName, true) == 0) &&
                (String.Compare(Locale.CalendarType, calendarType, true) == 0) &&
                (String.Compare(Locale.TimeZoneID, timeZoneId, true) == 0))
            {
                return true;
            }

            return false;
        }
    }

}
