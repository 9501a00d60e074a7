// Stand-in for ZenviLin's transit data server: a small web server on loopback whose answers are
// computed from the data in data/ and the time asked.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace TransitApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("ZENVILIN_REQUEST_URL") ?? "http://127.0.0.1:5080/";
            TransitServer.Start(url).WaitForShutdown();
        }
    }

    public static class TransitServer
    {
        public static WebApplication Start(string url)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            builder.Services.ConfigureHttpJsonOptions(o => {
                o.SerializerOptions.PropertyNamingPolicy = null;
                o.SerializerOptions.IncludeFields = true;
            });
            WebApplication app = builder.Build();

            Timetable t = Timetable.Load(Path.Combine(AppContext.BaseDirectory, "data", "transit.json"));
            app.MapGet("/nearby_stops", (double latitude, double longitude) =>
                t.Nearby(new Stop { Latitude = latitude, Longitude = longitude }));
            app.MapGet("/station_search", (string query, double? latitude, double? longitude) =>
                t.Search(query, latitude == null ? null : new Stop { Latitude = latitude.Value, Longitude = longitude.Value }));
            app.MapGet("/bus_departures", (string stop_id) => t.Departures(stop_id, Now(), false));
            app.MapGet("/rail_departures", (string stop_id) => {
                DateTime now = Now();
                return new { Departures = t.Departures(stop_id, now, false), Arrivals = t.Departures(stop_id, now, true) };
            });
            app.MapGet("/metro_departures", (string stop_id) => {
                DateTime now = Now();
                return t.Board(stop_id, now, false).GroupBy(v => v.Trip.Line).Select(line => new {
                    LineName = line.Key.Name,
                    LineColor = line.Key.Color,
                    Directions = line.GroupBy(v => v.Trip.Dir).OrderBy(d => d.Key).Select(d => new {
                        DirectionName = line.Key.Directions[d.Key].Name,
                        Times = d.Select(v => t.Departure(v.Trip, v.Call, now, false))
                    })
                });
            });
            app.MapGet("/live_progress", (string journey_id) => t.LiveProgress(journey_id));
            app.MapGet("/plan_trip", (string start_name, double start_latitude, double start_longitude,
                string finish_name, double finish_latitude, double finish_longitude,
                string date, string date_mode, string modes, string route) =>
                Planner.Plan(t,
                    new Stop { Name = start_name, Latitude = start_latitude, Longitude = start_longitude },
                    new Stop { Name = finish_name, Latitude = finish_latitude, Longitude = finish_longitude },
                    DateTime.Parse(date, CultureInfo.InvariantCulture), date_mode == "arrive",
                    (modes ?? "").Split(','), route, Now()));

            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        // Local time without a zone, as the app reads it.
        static DateTime Now()
        {
            return new DateTime(DateTime.Now.Ticks);
        }
    }
}
