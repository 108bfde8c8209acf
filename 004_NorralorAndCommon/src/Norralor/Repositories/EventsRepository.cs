/*
 * Builds calendar items from the current location's events XML file. Every event element is parsed
 * first, then each calendar element collects the events whose CalendarId matches its id. When the
 * file lists no calendars, one catch-all calendar with id 0 holds every event. With no current
 * location, no "events-file" option, or any exception, an empty list is returned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Cyvetix.Folio.Api;
using Norralor.Models;
using System.Linq;
using Android.Content;

namespace Norralor.Repositories
{
	/// <summary>
	/// Events repository: data source for the events calendars
	/// </summary>
	public class EventsRepository : ModuleItemRepository
	{
		#region Constructors
		
		#endregion
		#region ModuleItemRepository
		
		protected override List<ModuleItem> LoadItems( Cyvetix.Folio.Api.Module module )
		{
			var items = new List<ModuleItem>();
			
			try
			{

				TrackParsingBegin( module );
				
				if ((Globals.Locations.Current != null) && Globals.Locations.Current.Options.HasFile("events-file"))
				{
					// Open events xml file
					var events = XDocument.Load( Globals.Locations.Current.Options.GetAsFile( "events-file", "" ) );
					
					var individualEvents = new List<Event>();
					// Parse Online/Local events
					foreach( var item in TryParseItems( events.Element( "events" ), "event", false ) )
					{
						var e = new Event();
						e.Title = LoadChildValue( item, "title", true, "" );
						e.Description = LoadChildValue( item, "description", false, "" );
						e.When = LoadChildValue<DateTime>( item, "when", true, new DateTime() );
						// The local UTC offset at that moment is added to the parsed time, so
						// 12:00 becomes 07:00 where the offset is -5 hours.
						var offset = TimeZone.CurrentTimeZone.GetUtcOffset(e.When);
						e.When = e.When.Add(offset);
						// An event without a calendarId gets 0, which matches only a calendar
						// whose id is 0.
						e.CalendarId = LoadChildValue<Int32>( item, "calendarId", false, 0 );
						e.LongDescription = LoadChildValue( item, "longdescription", false, "" );
						
						individualEvents.Add(e);
					}

					// now get the calendars
					var retList = new List<ModuleItem>();
				    foreach( var item in TryParseItems( events.Element( "events" ).Element( "calendars" ), "calendar", false ) ) {
						var calendar = new Calendar();

				        calendar.Id = LoadAttribute<Int32>( item, "id", true, 0 );
				        calendar.Name = LoadAttribute( item, "name", true, "" );
						// An event whose CalendarId matches no listed calendar is left out of
						// every calendar.
						calendar.Events = individualEvents.Where( e => e.CalendarId == calendar.Id ).ToList();
						retList.Add(calendar);
				        
				    }

					// If there were no calendars, but there is an event(s),
					//   we just return a calendar with the default ID
					if( retList.Count == 0 )
					{
						var cal = new Calendar();
						cal.Id = 0;
						cal.Name = "All Events";
						cal.Events = individualEvents;
						retList.Add( cal );
					}
					return retList;
				}
			}
			catch (Exception exc)
			{
				Diagnostics.WriteWarning( "'{0}' threw exception '{1}'", GetParsingName(), exc.Message );
			}
			
			// Reached only when no events file was available or parsing threw, so callers get an
			// empty list.
			return items;
		}
		
		protected override ModuleItem GetDefaultItem( Cyvetix.Folio.Api.Module module )
		{
			return new Norralor.Models.Calendar();
		}
		
		#endregion
	}
}
