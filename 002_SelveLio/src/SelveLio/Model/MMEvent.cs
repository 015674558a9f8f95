/*
 * Describes an event with its city, country, start and end stored as 64-bit numbers, and the idle
 * modes and apps it uses.
 */
using System;
using System.Collections.Generic;

namespace SelveLio.Model
{
    public class MMEvent : MMModel
    {
        public Int64 EventId;

        public string Name;

        public Int64 StartDateTime;

        public Int64 EndDateTime;

        public string City;

        public string Country;

        public List<MMIdleMode> IdleModes;

        public List<MMApp> Apps;
    }
}
