/*
 * Ranges with a start and an end, and a date-time form that tests single values and overlapping
 * ranges.
 */
using System;

namespace Melvitia.Types
{
    public interface IRange<T>
    {
        T Start { get; }
        T End { get; }
        bool IsInRange(T value);
    }

    public class DateTimeRange : IRange<DateTime>
    {
        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }


        public DateTimeRange(DateTime aStart, DateTime aEnd)
        {
            Start = aStart;
            End = aEnd;
        }

        /// <summary>
        /// Both ends are inclusive. Start is not checked against End, so when Start is after End
        /// nothing is in range.
        /// </summary>
        public bool IsInRange(DateTime value)
        {
            return Start <= value && value <= End;
        }

        /// <summary>
        /// True when either end of the given range falls inside this one. A range that encloses
        /// this one with both ends outside gives false.
        /// </summary>
        public bool IsInRange(DateTimeRange range) {
            return IsInRange(range.Start) || IsInRange(range.End);
        }
    }
}
