/*
 * Turns an app name and an array of argument strings into an Android intent and starts it from
 * Game.Activity, returning whether a launch went ahead. LaunchApp upper-cases the name and routes
 * it to one of six string-array overloads. Each of these pulls its named values out of the array
 * with MiscUtilityFunctions.GetVariableFromArgsWithName and passes them to a typed overload that
 * builds and starts the intent. The typed overloads can also be called directly. Private helpers
 * encode calendar values, convert times to epoch milliseconds, join query pieces and split
 * recipient lists. The class holds no state, so calls can come in any order.
 */
using CommonShared;
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Net;
using Android.Webkit;
using Android.Views;
using Android.Widget;
using Uri = Android.Net.Uri;

namespace RENRORIX.Engine
{
    public static class AppLauncher
    {
        /// <summary>
        /// Router keys compared with the upper-cased app name, so each key must stay upper-case or
        /// its case can never be reached.
        /// </summary>
        private const string APP_EMAIL = "EMAIL";
        private const string APP_PHONE = "PHONE";
        private const string APP_MAP = "MAP";
        private const string APP_STREETVIEW = "STREETVIEW";
        private const string APP_URL = "URL";
        private const string APP_CALENDAR = "CALENDAR";
    
        /// <summary>
        /// Launches the named app with the specified args
        /// </summary>
        /// <param name="app">String representation of the associated app.  Essentially a router</param>
        /// <param name="args">Target arguments for each care</param>
        public static bool LaunchApp(string app, string[] args)
        {
            bool result = false;

            // A null or empty app name, a null args array or an array with no elements returns
            // false before any routing. The overloads repeat the args check so they can also be
            // called directly.
            if(!String.IsNullOrEmpty(app) && args != null && args.Any())
            {
                // Upper-casing makes routing case-insensitive, so "Map" and "map" both reach
                // LaunchMap. A name that matches no case leaves result false.
                app = app.ToUpper();
                switch(app)
                {
                    case APP_EMAIL:
                        result = LaunchEmail(args);
                        break;
                    case APP_PHONE:
                        result = LaunchPhone(args);
                        break;
                    case APP_MAP:
                        result = LaunchMap(args);
                        break;
                    case APP_STREETVIEW:
                        result = LaunchStreetView(args);
                        break;
                    case APP_URL:
                        result = LaunchUrl(args);
                        break;
                    case APP_CALENDAR:
                        result = LaunchCalendar(args);
                        break;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Pulls the to, cc, bcc, subject and body values out of args by name and hands them to the
        /// string overload, which decides whether anything is launched.
        /// </summary>
        public static bool LaunchEmail(string[] args)
        {
            bool result = false;
            if (args != null && args.Any())
            {
                string to = MiscUtilityFunctions.GetVariableFromArgsWithName("to", args);
                string cc = MiscUtilityFunctions.GetVariableFromArgsWithName("cc", args);
                string bcc = MiscUtilityFunctions.GetVariableFromArgsWithName("bcc", args);
                string subject = MiscUtilityFunctions.GetVariableFromArgsWithName("subject", args);
                string body = MiscUtilityFunctions.GetVariableFromArgsWithName("body", args);

                result = LaunchEmail(to, cc, bcc, subject, body);
            }

            return result;
        }

        /// <summary>
        /// Builds an ActionSend intent holding only the fields that are present. Result turns true
        /// as soon as any one field is added, so a message with only a subject is still launched.
        /// </summary>
        public static bool LaunchEmail(String to, String cc, String bcc, String subject, String body)
        {
            bool result = false;

            try
            {
                // Recipient lists are semicolon-separated, so two names joined by one semicolon
                // become a two-element array. A null or empty string yields null, which the checks
                // below skip.
                string[] toAddr = SplitString(to, ';');
                string[] ccAddr = SplitString(cc, ';');
                string[] bccAddr = SplitString(bcc, ';');

                Intent email = new Intent(Intent.ActionSend);
                if (toAddr != null && toAddr.Any())
                {
                    email.PutExtra(Intent.ExtraEmail, toAddr);
                    result = true;
                }
                if (ccAddr != null && ccAddr.Any())
                {
                    email.PutExtra(Intent.ExtraCc, ccAddr);
                    result = true;
                }
                if (bccAddr != null && bccAddr.Any())
                {
                    email.PutExtra(Intent.ExtraBcc, bccAddr);
                    result = true;
                }
                if (!String.IsNullOrEmpty(subject))
                {
                    email.PutExtra(Intent.ExtraSubject, subject);
                    result = true;
                }
                if (!String.IsNullOrEmpty(body))
                {
                    email.PutExtra(Intent.ExtraText, body);
                    result = true;
                }
               
                // When no field was set, no intent is started and false is returned. The
                // message/rfc822 type limits the chooser to apps that handle email messages.
                if (result)
                {
                    email.SetType("message/rfc822");
                    Game.Activity.StartActivity(email);
                }
            }
                
            catch
            {
                //fail
            }
            return result;
        }


        /// <summary>
        /// Reads the value named "number" from args and passes it on; an empty number gives false
        /// in the overload.
        /// </summary>
        public static bool LaunchPhone(String[] args)
        {
            bool result = false;

            if (args != null && args.Any())
            {
                result = LaunchPhone(MiscUtilityFunctions.GetVariableFromArgsWithName("number", args));
            }

            return result;
        }
        
        public static bool LaunchPhone(String phoneNumber)
        {
            bool result = false;
            if (!String.IsNullOrEmpty(phoneNumber))
            {
                try
                {
                    // Adds the tel: scheme when it is missing, so 5551234 becomes tel:5551234 and
                    // Uri.Parse yields a phone URI. A value that already starts with tel: is used
                    // as is.
                    if (!phoneNumber.StartsWith("tel:"))
                        phoneNumber = "tel:" + phoneNumber;

                    var uri = Uri.Parse(phoneNumber);
                                  
                    // ActionDial opens the dialer with the number filled in rather than placing
                    // the call.
                    var intent = new Intent(Intent.ActionDial, uri);
                    Game.Activity.StartActivity(intent);
                    // Result is set only after StartActivity returns, so a throw from Parse or
                    // StartActivity leaves false.
                    result = true;
                }
                catch
                {
                }
            }

            return result;
        }

        /// <summary>
        /// Collects the start and the end, each as both a street address and a geolocation, plus
        /// travelmode. It then defers to the typed overload, which prefers the geolocation over the
        /// address on each side.
        /// </summary>
        public static bool LaunchMap(string[] args)
        {
            bool result = false;

            if (args != null && args.Any())
            {
                string endAddress = MiscUtilityFunctions.GetVariableFromArgsWithName("endAddress", args);
                string startAddress = MiscUtilityFunctions.GetVariableFromArgsWithName("startAddress", args);
                string endGeolocation = MiscUtilityFunctions.GetVariableFromArgsWithName("endGeolocation", args);
                string startGeolocation = MiscUtilityFunctions.GetVariableFromArgsWithName("startGeolocation", args);
                string mode = MiscUtilityFunctions.GetVariableFromArgsWithName("travelmode", args);

                result = LaunchMap(endAddress, endGeolocation, startAddress, startGeolocation, mode);
            }
            return result;
        }

        public static bool LaunchMap(String endAddress, String endGeoLocation, String startAddress, String startGeoLocation, string mode)
        {
            bool result = false;

            try
            {
                // Spaces are stripped from coordinates only, so "1.5, 2.5" becomes "1.5,2.5".
                // Addresses keep their spaces and are encoded later.
                if (!String.IsNullOrEmpty(startGeoLocation))
                    startGeoLocation = startGeoLocation.Replace(" ", String.Empty);
                if (!String.IsNullOrEmpty(endGeoLocation))
                    endGeoLocation = endGeoLocation.Replace(" ", String.Empty);

                bool hasStart = !String.IsNullOrEmpty(startAddress) || !String.IsNullOrEmpty(startGeoLocation);
                bool hasEnd = !String.IsNullOrEmpty(endAddress) || !String.IsNullOrEmpty(endGeoLocation);

                bool hasStartAndEnd = hasStart && hasEnd;
                // hasEndOnly is true whenever exactly one side is known, including a start with no
                // end. That single place is then searched for rather than routed to.
                bool hasEndOnly = !hasStartAndEnd && (hasEnd || hasStart);  //Point from current location to here

                // With neither side given, nothing is launched and false is returned.
                if (hasStartAndEnd || hasEndOnly)
                {
                    string startQuery = string.Empty;
                    if (hasStart)
                    {
                        string querykey = string.Empty;
                        // Map legacy querying method changed...
                        if (hasStartAndEnd)
                        {
                            querykey = "origin=";
                        }
                        else if (hasEndOnly)
                        {
                            querykey = "query=";
                        }
                        // Single-place searches use the query key, while routes use origin. The
                        // geolocation wins over the address when both are set, and Uri.Encode
                        // escapes spaces and separators.
                        startQuery = string.Format("{0}{1}", querykey, Uri.Encode(!String.IsNullOrEmpty(startGeoLocation) ? startGeoLocation : startAddress));
                    }

                    string endQuery = string.Empty;
                    if (hasEnd)
                    {
                        string querykey = string.Empty;
                        if (hasStartAndEnd)
                        {
                            querykey = "destination=";
                        }
                        else if (hasEndOnly)
                        {
                            querykey = "query=";
                        }

                        endQuery = string.Format("{0}{1}", querykey, Uri.Encode(!String.IsNullOrEmpty(endGeoLocation) ? endGeoLocation : endAddress));
                    }
                    
                    string modeQuery = string.Empty;
                    // travelmode only applies to routes; for a single-place search it is dropped
                    // even when given.
                    if (hasStartAndEnd && !String.IsNullOrEmpty(mode))
                    {
                        modeQuery = string.Format("travelmode={0}", mode);
                    }
                    
                    string uriString = string.Empty;
                    if (hasEndOnly)
                    {
                        // In the one-place case exactly one of endQuery and startQuery is
                        // non-empty, so this picks whichever side was supplied.
                        string coordinateQuery = !String.IsNullOrEmpty(endQuery) ? endQuery : startQuery;
                        string queryString = CombineQueries(coordinateQuery);
                        // Example: an end address of "Main St" alone gives the search path
                        // followed by "?api=1&query=Main%20St".
                        uriString = string.Format("https://www.google.com/maps/{0}/?api=1{1}", "search", queryString);
                    }
                    else if (hasStartAndEnd)
                    {
                        // Example: origin A, destination B and mode walking give the dir path
                        // followed by
                        // "?api=1&dir_action=navigate&origin=A&destination=B&travelmode=walking".
                        // CombineQueries skips any empty piece, such as a missing mode.
                        string queryString = CombineQueries("dir_action=navigate", startQuery, endQuery, modeQuery);

                        uriString = string.Format("https://www.google.com/maps/{0}/?api=1{1}", "dir", queryString);
                    }

                    Uri uri = Uri.Parse(uriString);
                    Intent intent = new Intent(Intent.ActionView, uri);
                    Game.Activity.StartActivity(intent);
                    result = true;
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Reads geolocation, pitch, yaw, zoom and mz from args; the typed overload requires only
        /// geolocation.
        /// </summary>
        public static bool LaunchStreetView(string[] args)
        {
            bool result = false;

            if (args != null && args.Any())
            {
                string geolocation = MiscUtilityFunctions.GetVariableFromArgsWithName("geolocation", args);
                string pitch = MiscUtilityFunctions.GetVariableFromArgsWithName("pitch", args);
                string yaw = MiscUtilityFunctions.GetVariableFromArgsWithName("yaw", args);
                string zoom = MiscUtilityFunctions.GetVariableFromArgsWithName("zoom", args);
                string mz = MiscUtilityFunctions.GetVariableFromArgsWithName("mz", args);

                result = LaunchStreetView(geolocation, pitch, yaw, zoom, mz);
            }
            return result;
        }


        public static bool LaunchStreetView(String geoLocation, String pitch, String yaw, String zoom, String mz)
        {
            bool result = false;
            // Without a geolocation nothing is launched and false is returned.
            if (!String.IsNullOrEmpty(geoLocation))
            {
                try
                {
                    // Missing camera values fall back to fixed defaults, so with only a location
                    // the URI ends in "&cbp=1,0,1,1.0,0&mz=18".
                    pitch = !String.IsNullOrEmpty(pitch) ? pitch : "0";
                    yaw = !String.IsNullOrEmpty(yaw) ? yaw : "0";
                    zoom = !String.IsNullOrEmpty(zoom) ? zoom : "1.0";
                    mz = !String.IsNullOrEmpty(mz) ? mz : "18";

                    geoLocation = geoLocation.Replace(" ", String.Empty);

                    // In cbp, yaw comes before zoom and pitch comes after it, which is not the
                    // parameter order of this method; keep the format arguments in this order.
                    string url = string.Format("google.streetview:cbll={0}&cbp=1,{1},1,{2},{3}&mz={4}",
                                                geoLocation, yaw, zoom, pitch, mz);
             
                    // Set after the launch, so if Parse or StartActivity throws, the catch
                    // leaves the false value in place.
                    Uri uri = Uri.Parse(url);
                    Intent intent = new Intent(Intent.ActionView, uri);
                    Game.Activity.StartActivity(intent);
                    result = true;
                }
                catch
                {
                    //null behavior
                }
            }
            return result;
        }


        /// <summary>
        /// Reads the value named "url" from args and passes it to the string overload.
        /// </summary>
        public static bool LaunchUrl(string[] args)
        {
            bool result = false;

            if (args != null && args.Any())
            {
                result = LaunchUrl(MiscUtilityFunctions.GetVariableFromArgsWithName("url", args));
            }

            return result;
        }


        public static bool LaunchUrl(string url)
        {
            bool result = false;

            try
            {
                if (!String.IsNullOrEmpty(url))
                {
                    // Double quotes are removed, so a value wrapped in quotes is parsed without
                    // them. Other characters go to Uri.Parse unchanged.
                    url = url.Replace("\"", String.Empty);
                    Uri uri = Uri.Parse(url);
                    Intent intent = new Intent(Intent.ActionView, uri);
                    Game.Activity.StartActivity(intent);
                    result = true;
                }
            }
            catch
            {
                //null behavior
            }
            return result;
        }

        /// <summary>
        /// Gathers the event fields from args by name and passes all eleven values, in order, to
        /// the typed overload.
        /// </summary>
        public static bool LaunchCalendar(String[] args)
        {
            bool result = false;

            if (args != null && args.Any())
            {
                string title = MiscUtilityFunctions.GetVariableFromArgsWithName("title", args);
                string description = MiscUtilityFunctions.GetVariableFromArgsWithName("description", args);

                string startTime = MiscUtilityFunctions.GetVariableFromArgsWithName("startTime", args);
                string endTime = MiscUtilityFunctions.GetVariableFromArgsWithName("endTime", args);
                string allday = MiscUtilityFunctions.GetVariableFromArgsWithName("allday", args);
                
                string timeZone = MiscUtilityFunctions.GetVariableFromArgsWithName("timeZone", args);
                string location = MiscUtilityFunctions.GetVariableFromArgsWithName("location", args);
                string recurrence = MiscUtilityFunctions.GetVariableFromArgsWithName("recurrence", args);
                string emails = MiscUtilityFunctions.GetVariableFromArgsWithName("emails", args);
                string accessLevel = MiscUtilityFunctions.GetVariableFromArgsWithName("accesslevel", args);
                string availability = MiscUtilityFunctions.GetVariableFromArgsWithName("availability", args);

                result = LaunchCalendar(title, description, startTime, endTime, allday, timeZone, location, recurrence, emails, accessLevel, availability);
            }

            return result;
        }

        //Sadly this isn't very flexible or configurable in a "standard" way. Launches with the system radial menu allowing the user to select which calendar experience they would like to access.
        //If only 1 exists, it will go directly to that calendar
        public static bool LaunchCalendar(String title, String description, String startTime, String endTime, String allday, String timeZone, String location, String recurrenceRules, String emails, String accessLevel, String availability)
        {
            bool result = false;
            try
            {
                // ActionInsert on the events content URI asks a calendar app to open a new-event
                // editor, prefilled from the extras below. This code writes nothing to the
                // calendar itself.
                Intent intent = new Intent(Intent.ActionInsert, CalendarContract.Events.ContentUri);
                intent.PutExtra("title", title);
                intent.PutExtra("description", description);

                bool alldayBool;
                // allDay is sent only for text that bool.TryParse accepts, meaning "true" or
                // "false" in any case. Anything else leaves the extra out.
                if(bool.TryParse(allday, out alldayBool))
                { 
                    intent.PutExtra("allDay", alldayBool);
                }

                string timeZoneToUse = null;
                if (!String.IsNullOrEmpty(timeZone))
                {
                    // The ID of the zone is sent; an unknown ID returns the
                    // GMT zone on Java, so it still sets an ID.
                    timeZoneToUse = Java.Util.TimeZone.GetTimeZone(timeZone)?.ID;
                    if (!String.IsNullOrEmpty(timeZoneToUse))
                    {
                        intent.PutExtra("eventTimezone", timeZoneToUse);
                    }
                }

                DateTime startTimeParsed;
                // A missing or unparseable time leaves out the matching extra rather than sending
                // zero.
                bool startTimeParseSuccessful = DateTime.TryParse(startTime, out startTimeParsed);
                
                DateTime endTimeParsed;
                bool endTimeParseSuccessful = DateTime.TryParse(endTime, out endTimeParsed);

                //Documentation exists here: https://developer.android.com/reference/android/provider/CalendarContract.Events

                //We start by putting in all of the normal calendar event stuffs
                // Assumes these values are "local" to the device, not actual utc, for initial event start/end times.
                // This allows "hints" to calendars if the user changes their calendar's timezone after the fact.
                if (startTimeParseSuccessful)
                {
                    intent.PutExtra("beginTime", ConvertDateTimetoMS(startTimeParsed));
                }
                if (endTimeParseSuccessful)
                {
                    intent.PutExtra("endTime", ConvertDateTimetoMS(endTimeParsed));
                }

                if (!String.IsNullOrEmpty(location))
                {
                    intent.PutExtra("eventLocation", location);
                }

                if (!String.IsNullOrEmpty(recurrenceRules))
                {
                    intent.PutExtra("rrule", recurrenceRules);
                }

                // The access level and availability extras are always added, and fall back to 0
                // when their inputs are empty or unknown.
                intent.PutExtra(CalendarContract.Events.InterfaceConsts.AccessLevel, GetCalendarAccessLevelFromString(accessLevel));
                intent.PutExtra(CalendarContract.Events.InterfaceConsts.Availability, GetCalendarAvailability(availability, 0));

                intent.PutExtra(Intent.ExtraEmail, emails);
                Game.Activity.StartActivity(intent);

                // Reached only after StartActivity returns; any exception while building or
                // starting the intent yields false.
                result = true;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Matching is by substring after upper-casing, so "public" or "isPublic" gives 3. Text
        /// that contains PRIVATE but not PUBLIC gives 2, and anything else, including empty input,
        /// gives 0.
        /// </summary>
        private static int GetCalendarAccessLevelFromString(string input)
        {
            int level = 0; //Default
            if (!String.IsNullOrEmpty(input))
            {
                input = input.ToUpper(); //Uppercase, as everything should be

                if (input.Contains("PUBLIC"))
                    level = 3;
                else if(input.Contains("PRIVATE"))
                    level = 2;
            }

            return level;
        }

        /// <summary>
        /// Returns the EventsAvailability value whose name matches the input ignoring case. Empty
        /// input, or input that matches no name, gives defaultAvailablity.
        /// </summary>
        private static int GetCalendarAvailability(string input, int defaultAvailablity)
        {
            int avail = defaultAvailablity;

            if (!String.IsNullOrEmpty(input))
            {
                int value = GetEnumValueFromString(typeof(EventsAvailability), input);
                if (value >= 0)
                {
                    avail = value;
                }
            }

            return avail;
        }

        private static int GetEnumValueFromString(Type enumType, string input)
        {
            int result = -1;
            if (!string.IsNullOrEmpty(input))
            {
                // Each integer from 0 to count−1 is looked up by name, so a member is found only
                // if its underlying value lies in that range. The loop returns the first match, or
                // −1 if none matches.
                int total = Enum.GetNames(enumType).Length;

                for (var i = 0; i < total; i++)
                {
                    if(string.Equals(Enum.GetName(enumType, i), input, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = i;
                        break;
                    }
                }
            }
            

            return result;
        }

        /// <summary>
        /// Converts a DateTime value to the number of miliseconds since the UNIX Epoch
        /// </summary>
        /// <param name="time">DateTime Value to convert</param>
        /// <returns>Always returns a value, starting from Jan 1, 1970</returns>
        private static long ConvertDateTimetoMS(DateTime time)
        {
            long result = 0;
            // ToUniversalTime treats the Unspecified kind, which DateTime.TryParse gives for text
            // with no offset, as local time. For example, a time one hour after the epoch in local
            // time, on a device at UTC+1, gives 0. The cast drops fractional milliseconds.
            result = (long)time.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            return result;
        }

        /// <summary>
        /// Combines multiple query strings into a combined querystring before the resource/resource details. 
        /// Launching URI for example: "ANYURL.COM/MYFULLURL?q=segment1&amp;query1=value1&amp;query2=value2&amp;segment5"
        /// </summary>
        private static string CombineQueries(params string[] args)
        {
            string result = string.Empty;

            if (args != null && args.Any())
            {
                foreach (var item in args)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        // Each non-empty item is appended with a leading &, so ("a=1", "", "b=2")
                        // gives "&a=1&b=2", ready to follow "?api=1". No items, or only empty
                        // ones, give an empty string.
                        result = string.Format("{0}&{1}", result, item);
                    }
                }
            }

            return result;
        }

        private static string[] SplitString(string toSplit, char splitChar)
        {
            string[] result = null;
            if(!String.IsNullOrEmpty(toSplit))
            {
                // Returns null rather than an empty array for null or empty input. Split keeps
                // empty entries, so "x;" yields "x" and "".
                result = toSplit.Split(splitChar);
            }
            return result;
        }
    }
}
