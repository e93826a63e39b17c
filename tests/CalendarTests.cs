/*
 * Tests date conversion between calendars under an en-US culture. The constructor sets that
 * culture and Dispose restores the saved one, so parsing and formatting don't depend on the
 * machine. NumericCalendar overrides the string conversion to print the target calendar's month,
 * day and year zero-padded, which makes results easy to compare.
 */
using System;
using System.Globalization;
using System.Threading;
using Obnevio.BatchProcessor.ComponentModel;
using Obnevio.BatchProcessor.ComponentModel.LFSO92;
using Obnevio.Project;
using Xunit;

public class CalendarTests : IDisposable
{
    // A calendar that writes a Gregorian date as month/day/year of the target calendar.
    class NumericCalendar : Lfso90Calendar
    {
        public override string ConvertDateString(string value, Calendar from, Calendar to)
        {
            DateTime date = DateTime.Parse(value, LFCulture);
            // For example, 15 March 2024 converted to the Thai Buddhist calendar, whose years run
            // 543 ahead, prints as 03/15/2567.
            return string.Format("{0:00}/{1:00}/{2:0000}", to.GetMonth(date), to.GetDayOfMonth(date), to.GetYear(date));
        }
    }

    readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

    public CalendarTests()
    {
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
    }

    public void Dispose()
    {
        Thread.CurrentThread.CurrentCulture = culture;
    }

    [Fact]
    public void DatesConvertBetweenNamedCalendars()
    {
        var calendar = new NumericCalendar();
        Assert.Equal("03/15/2567", calendar.ConvertDateString("3/15/2024", LfCalendar.SupportedCalendars.Default, LfCalendar.SupportedCalendars.ThaiBuddist));
        Assert.Equal("Thai Buddhist", calendar.GetCalendarName(LfCalendar.SupportedCalendars.ThaiBuddist));
        Assert.True(calendar.IsCalendarAvailable(LfCalendar.SupportedCalendars.Hijri) && calendar.IsCalendarAvailable(LfCalendar.SupportedCalendars.Default));
        // Julian is a named calendar, yet it is reported as not available.
        Assert.False(calendar.IsCalendarAvailable(LfCalendar.SupportedCalendars.Julian));

        string changedTo = null;
        // The event gives the new calendar by name, here "Persian".
        calendar.CalendarChanged += (sender, e) => changedTo = e.NewValue;
        calendar.SetCurrentCalendarType(LfCalendar.SupportedCalendars.Persian);
        Assert.Equal("Persian", changedTo);
        Assert.IsType<PersianCalendar>(calendar.CurrentCalendar);

        var lfso = new Lfso90Calendar("en-US", null);
        // This overload names the calendar by culture key and formats with en-US, so it has no
        // padding: 15 March 2024 becomes 12/25/1402 in the Persian calendar.
        Assert.Equal("12/25/1402", lfso.ConvertDateString("3/15/2024", "persian", "en-US", null));
        Assert.Equal("9/6/1445", lfso.ConvertDateString("3/15/2024", "islamic-civil", "en-US", null));
        // The time part is carried through unchanged, and only the year moves into the Buddhist
        // era.
        Assert.Equal("3/15/2567 2:05 PM", lfso.ConvertDateTimeString("3/15/2024 2:05 PM", "buddhist", "en-US", null));
    }

    /// <summary>
    /// The time part survives the same-calendar case. Text that does not parse as a date is
    /// returned as given, without an exception.
    /// </summary>
    [Theory]
    [InlineData("3/5/2024", "Hijri", "Hijri", "03/05/2024")]              // same calendar: reformatted only
    [InlineData("3/5/2024 2:30:00 PM", "Hijri", "Hijri", "03/05/2024 2:30:00 PM")]
    [InlineData("not a date", "Hijri", "Hijri", "not a date")]
    [InlineData("3/5/2024", "Default", "Martian", "03/05/2024")]           // unknown calendar: Gregorian
    public void SpecialConversions(string date, string from, string to, string expected)
    {
        Assert.Equal(expected, new NumericCalendar().ConvertDateString(date, from, to));
    }
}
