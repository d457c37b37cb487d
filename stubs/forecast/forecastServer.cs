// Replacement for the weather forecast service (it can't be had here): a small HTTP server on
// loopback answering GET /data/2.5/forecast?lat=&lon=&cnt=N with the weather of the place in its
// places file nearest to lat/lon. Runs reach it as their HTTP proxy, so the game's URL stays.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

public static class forecastServer
{
    /// <summary>Listens on 127.0.0.1 (port 0: any free one) and returns the port.</summary>
    public static int start(string placesFile, int port = 0)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                using TcpClient client = listener.AcceptTcpClient();
                try
                {
                    answer(client.GetStream(), placesFile);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("forecast: " + e.Message);
                }
            }
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private static void answer(NetworkStream stream, string placesFile)
    {
        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
        string target = reader.ReadLine()?.Split(' ')[1] ?? "/";
        while (!string.IsNullOrEmpty(reader.ReadLine()))
        {
        }
        Uri uri = new Uri(target.StartsWith("http") ? target : "http://localhost" + target);
        var query = HttpUtility.ParseQueryString(uri.Query);
        string status = "200 OK";
        string body;
        JsonElement[] places = JsonDocument.Parse(File.ReadAllText(placesFile)).RootElement.EnumerateArray().ToArray();
        if (!uri.AbsolutePath.EndsWith("/data/2.5/forecast") || places.Length == 0
            || !double.TryParse(query["lat"], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
            || !double.TryParse(query["lon"], NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
        {
            status = "404 Not Found";
            body = "{\"cod\":\"404\",\"message\":\"no forecast for this request\"}";
        }
        else
        {
            JsonElement place = places.OrderBy(p => Math.Pow(p.GetProperty("lat").GetDouble() - lat, 2) + Math.Pow(p.GetProperty("lon").GetDouble() - lon, 2)).First();
            // A missing or unparsable cnt gives a single entry here, where the real forecast
            // service returns its full list of forty three-hour entries when cnt is left out.
            body = forecast(place, int.TryParse(query["cnt"], out int count) ? count : 1);
        }
        byte[] content = Encoding.UTF8.GetBytes(body);
        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
        stream.Write(head);
        stream.Write(content);
    }

    // The rain amount is written with a decimal point, as the service writes it.
    private static string forecast(JsonElement place, int count)
    {
        string rain = place.TryGetProperty("rain", out JsonElement r) ? ",\"rain\":{\"3h\":" + r.GetDouble().ToString("0.0##", CultureInfo.InvariantCulture) + "}" : "";
        // Temperature and wind are fixed and every entry is the same copy, whereas the real
        // service gives each three-hour slot its own time and measured values.
        string entry = "{\"main\":{\"temp\":288.15},\"wind\":{\"speed\":3.1},\"weather\":[{\"id\":" + place.GetProperty("id").GetInt32()
            + ",\"main\":" + JsonSerializer.Serialize(place.GetProperty("main").GetString()) + "}]" + rain + "}";
        return "{\"city\":{\"name\":" + JsonSerializer.Serialize(place.GetProperty("name").GetString())
            + "},\"cnt\":" + count + ",\"list\":[" + string.Join(",", Enumerable.Repeat(entry, count)) + "]}";
    }

    public static void Main(string[] args)
    {
        string placesFile = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "places.json");
        int port = start(placesFile, args.Length > 1 ? int.Parse(args[1]) : 0);
        Console.WriteLine("forecast: http://127.0.0.1:" + port);
        Thread.Sleep(Timeout.Infinite);
    }
}
