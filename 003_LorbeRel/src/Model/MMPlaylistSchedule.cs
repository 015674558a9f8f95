/*
 * Decides whether a playlist schedule is active at the current local time and computes its next
 * start. StartDateTime and EndDateTime merge the date fields with the time-of-day fields and are
 * cached on first read, so those four fields must be set before then. A schedule is active when
 * now lies in that range and either it is a one-off or it matches both the allowed weekdays and
 * the daily time window. GetNextStartTime stores its answer in LastestNextStartTime, with
 * default(DateTime) meaning no further start.
 */
using LorbeRel.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorbeRel.Model
{
    public class MMPlaylistSchedule : MMModel
    {
        private DateTime Now { get { return DateTime.Now; } }

        public string OccuranceType;
        public string PlaylistId;
        public DateTime StartDate;
        public DateTime EndDate;
        public DateTime StartTime;
        public DateTime EndTime;
        public List<int> Days;
        public DateTime LastestNextStartTime;

        private DateTime _startDateTime;
        private DateTime _endDateTime;

        public bool IsWeekly { get { return OccuranceType == "Weekly"; } }
        public bool IsOnce { get { return OccuranceType == "Once"; } }
        public bool IsNow
        {
            get
            {
                // A Once schedule needs only the date range. Every other type, not just Weekly,
                // also needs the day and time checks.
                return InDateRange && (OccuranceType == "Once" || (InDayOfWeek && InTimeOfDay));
            }
        }

        public bool InDateRange
        {
            get
            {
                return StartDateTime <= Now && EndDateTime >= Now;
            }
        }

        public bool InDayOfWeek
        {
            get
            {
                // Days must not be null. An empty list or all seven days means every day, and the
                // values are DayOfWeek numbers, Sunday 0 through Saturday 6.
                if (Days.Count > 0 && Days.Count < 7)
                {
                    return Days.IndexOf((int)Now.DayOfWeek) != -1;
                }
                return true;
            }
        }

        public bool InTimeOfDay
        {
            get
            {
                // An EndTime at midnight leaves the window open until the day ends. Example: 09:00
                // to 17:00 matches from 09:00 until just before 17:00, while 09:00 to 00:00
                // matches from 09:00 to the end of the day.
                if ((StartTime.TimeOfDay <= Now.TimeOfDay))
                {
                    if ((EndTime.TimeOfDay == TimeSpan.Zero))
                    {
                        return true;
                    }
                    else
                    {
                        return (EndTime.TimeOfDay > Now.TimeOfDay);
                    }
                }
                return false;
            }
        }

        public DateTime GetNextStartTime()
        {
            if (!IsNow && IsOnce)
            {
                // Once but in wrong date: it starts later, or it is over
                return LastestNextStartTime = Now < StartDateTime ? StartDateTime : default(DateTime);
            }
            else if (Now < EndDateTime)
            {
                // Reached by recurring schedules and by a Once schedule that is active now. The
                // search starts at now, or at the range start if that is still ahead.
                var From = Now >= StartDateTime ? Now : StartDateTime;


                // Create Start DoW and Rotate
                List<int> TargetSchedule;
                // Same weekday rule as InDayOfWeek.
                if (Days.Count > 0 && Days.Count < 7)
                {
                    TargetSchedule = new List<int>(Days);
                }
                else
                {
                    TargetSchedule = new List<int>();
                    TargetSchedule.Add((int)DayOfWeek.Sunday);
                    TargetSchedule.Add((int)DayOfWeek.Monday);
                    TargetSchedule.Add((int)DayOfWeek.Tuesday);
                    TargetSchedule.Add((int)DayOfWeek.Wednesday);
                    TargetSchedule.Add((int)DayOfWeek.Thursday);
                    TargetSchedule.Add((int)DayOfWeek.Friday);
                    TargetSchedule.Add((int)DayOfWeek.Saturday);
                }
                // Days before From's weekday get +7, so the sorted list runs forward from From.
                // The copy shifted by another week makes index 1 exist even when only one day is
                // listed. Example: From is Wednesday (3) and Days is {1,3}, giving [3,8] and then
                // [3,8,10,15].
                var Rotated = TargetSchedule.Select(d => d < (int)From.DayOfWeek ? d + 7 : d).OrderBy(d => d).ToList();
                var Next = Rotated.Select(s => s + 7).ToList();
                Rotated.AddRange(Next);

                // Today or another day?
                var startDayOffset = 0;
                var daysDiff = 0;
                // If From's weekday is scheduled but today's window has already ended (EndTime is
                // not midnight and not later than From's time), the next listed day is taken.
                if (Rotated.IndexOf((int)From.DayOfWeek) != -1 && !(EndTime.TimeOfDay == TimeSpan.Zero) && !(EndTime.TimeOfDay > From.TimeOfDay))
                {
                    startDayOffset++;
                }
                // Example continued: at Wednesday 18:00 with EndTime 17:00, offset 1 picks 8, so
                // daysDiff is 5 and the start lands on Monday.
                daysDiff = Rotated[startDayOffset] - (int)From.DayOfWeek;

                // Uses From's date with the daily start clock time, so when today still qualifies
                // the result is today's start, which may already have passed.
                LastestNextStartTime = new DateTime(From.Year, From.Month, From.Day, StartDateTime.Hour, StartDateTime.Minute, StartDateTime.Second)
                    + TimeSpan.FromDays(daysDiff);

                // A start at or after EndDateTime means no later occurrence, so control falls
                // through to the default result.
                if (LastestNextStartTime < EndDateTime)
                {
                    return LastestNextStartTime;
                }
            }
            return LastestNextStartTime = default(DateTime);
        }

        public DateTime StartDateTime
        {
            get
            {
                if (_startDateTime == default(DateTime))
                {
                    // The date comes from StartDate and the clock time from StartTime; seconds are
                    // kept and milliseconds dropped.
                    _startDateTime = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, StartTime.Hour, StartTime.Minute, StartTime.Second);
                }
                return _startDateTime;
            }
        }

        public DateTime EndDateTime
        {
            get
            {
                if (_endDateTime == default(DateTime))
                {
                    // A midnight EndTime is read as the end of EndDate, so one day is added.
                    // Example: EndDate day D with EndTime 00:00 gives midnight at the start of day
                    // D+1.
                    _endDateTime = new DateTime(EndDate.Year, EndDate.Month, EndDate.Day, EndTime.Hour, EndTime.Minute, EndTime.Second)
                                   + (EndTime.TimeOfDay == TimeSpan.Zero ? TimeSpan.FromDays(1) : TimeSpan.FromDays(0));
                }
                return _endDateTime;
            }
        }
    }
}
