/*
 * Wraps one event history entry for display. It converts the entry's second counts into TimeSpans
 * and keeps the raw entry for its code and value.
 */
using PriviDex.ValnedorIntLib;
using System;

namespace SolmeMex
{
    class ErrorHistoryItem
    {
        /////////////////
        // constructors
        /////////////////
        public ErrorHistoryItem()
        {
            TimeStamp = TimeSpan.FromSeconds(0);
            timestamp_tick = 0;
            RunTime = TimeSpan.FromSeconds(0);
        }

        public ErrorHistoryItem(ValnedorInt.CS_EventHistoryEntry eventEntry,
            bool isError, string eventDescription)
        {
            TimeStamp = TimeSpan.FromSeconds(eventEntry.timestamp_s);
            timestamp_tick = eventEntry.timestamp_tick;
            RunTime = TimeSpan.FromSeconds(eventEntry.runtime_s);
            this.eventEntry = eventEntry;
            IsError = isError;
            EventDescription = eventDescription;
        }

        public TimeSpan TimeStamp { get; private set; }
        public uint timestamp_tick { get; private set; }
        public TimeSpan RunTime { get; private set; }

        public ValnedorInt.CS_EventHistoryEntry eventEntry { get; private set; }

        /// <summary>
        /// An event_code of 0 marks an unused history slot.
        /// </summary>
        public bool IsEmpty => (eventEntry.event_code == 0);
        /// <summary>
        /// value_is_float picks which view of the value is printed: 0 gives the unsigned integer,
        /// anything else gives the float.
        /// </summary>
        public string ValueString => eventEntry.value_is_float == 0 ? eventEntry.value.ULInteger.ToString() : eventEntry.value.FloatVal.ToString();
        public string EventDescription { get; private set; }

        public bool IsError { get; private set; }

        public override string ToString()
        {
            // Only the timestamp is shown, right-aligned to width 10.
            return TimeStamp.TotalSeconds.ToString().PadLeft(10);
        }
    }

}
