/*
 * A calendar module item with a name, numeric id and events. Each event has a title, a time, its
 * calendar id and short and long descriptions. Events stays null until assigned.
 */
using System;
using System.Collections.Generic;
using Cyvetix.Folio.Api;

namespace Norralor.Models
{
    public class Calendar : ModuleItem
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public List<Event> Events { get; set; }

        public Calendar() : base()
        {
        }
    }

    public class Event
    {
        public string Title { get; set; }
        public DateTime When { get; set; }
        public int CalendarId { get; set; }
        public string Description { get; set; }
        public string LongDescription { get; set; }

        public Event() : base()
        {
        }
    }
}
