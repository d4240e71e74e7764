// Stand-in for the CClarke.Plugin.Calendars package (Plugin.Calendars and its Abstractions; not served on this machine's NuGet).
// A device feature: the device's calendars are kept in memory; there is one writable local calendar.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Calendars.Abstractions;

namespace Plugin.Calendars.Abstractions
{
    public class Calendar
    {
        public string ExternalID { get; set; }
        public string Name { get; set; }
        public string AccountName { get; set; }
        public bool CanEditEvents { get; set; }
    }

    public class CalendarEvent
    {
        public string ExternalID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    public interface ICalendars
    {
        Task<IList<Calendar>> GetCalendarsAsync();
        Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent);
    }
}

namespace Plugin.Calendars
{
    public class CalendarsImplementation : ICalendars
    {
        readonly object gate = new object();
        /// <summary>
        /// This stub always offers exactly one writable calendar. The real plugin reads the
        /// device's own calendars, so a caller may get several, read-only ones that fail
        /// AddOrUpdateEventAsync, or none at all.
        /// </summary>
        readonly List<Calendar> calendars = new List<Calendar>
        {
            new Calendar { ExternalID = "1", Name = "Calendar", AccountName = "Device", CanEditEvents = true }
        };
        int nextEventId = 1;

        // Events per calendar ExternalID, for the host and tests to look at.
        public Dictionary<string, List<CalendarEvent>> Events { get; } = new Dictionary<string, List<CalendarEvent>>();

        public Task<IList<Calendar>> GetCalendarsAsync()
        {
            lock (gate)
                return Task.FromResult<IList<Calendar>>(new List<Calendar>(calendars));
        }

        public Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent)
        {
            if (calendar == null || calendarEvent == null)
                throw new ArgumentNullException(calendar == null ? nameof(calendar) : nameof(calendarEvent));
            if (!calendar.CanEditEvents)
                throw new InvalidOperationException("Cannot add event to readonly calendar");
            if (calendarEvent.End < calendarEvent.Start)
                throw new ArgumentException("End date must be after start date", nameof(calendarEvent));
            lock (gate)
            {
                if (!calendars.Exists(c => c.ExternalID == calendar.ExternalID))
                    throw new ArgumentException("Specified calendar not found on device", nameof(calendar));
                if (!Events.TryGetValue(calendar.ExternalID, out var list))
                    Events[calendar.ExternalID] = list = new List<CalendarEvent>();
                list.RemoveAll(e => calendarEvent.ExternalID != null && e.ExternalID == calendarEvent.ExternalID);
                if (calendarEvent.ExternalID == null)
                    calendarEvent.ExternalID = (nextEventId++).ToString();
                list.Add(calendarEvent);
            }
            return Task.CompletedTask;
        }
    }

    public static class CrossCalendars
    {
        public static ICalendars Current { get; } = new CalendarsImplementation();
    }
}
