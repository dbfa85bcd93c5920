// Stand-in for the paid exchange-rate web service that AlviMex.ExchangeRatesFetcher calls (its access key stays hidden;
// this server neither checks nor decodes it). It answers GET /api/latest and GET /api/yyyy-MM-dd with the euro reference
// rates of rates.csv: a day without a row takes the nearest earlier row, "latest" the last one. The program reaches it
// through the standard proxy setting, e.g. http_proxy=http://127.0.0.1:5099 (Kestrel accepts the absolute-URI form).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

var lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "rates.csv"));
var currencies = lines[0].Split(',').Skip(1).ToArray();
var rows = lines.Skip(1).Where(l => l.Trim().Length > 0).Select(l => l.Split(','))
    .Select(f => (Date: DateTime.ParseExact(f[0], "yyyy-MM-dd", CultureInfo.InvariantCulture), Rates: f.Skip(1).ToArray()))
    .OrderBy(r => r.Date).ToList();

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5099");
}
var app = builder.Build();

app.MapGet("/api/{day}", (string day) =>
{
    var row = rows[^1];
    if (day != "latest")
    {
        if (!DateTime.TryParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            return Results.Json(new { success = false, error = new { info = "Invalid date: " + day } }, statusCode: 400);
        }
        if (date < rows[0].Date)
        {
            return Results.Json(new { success = false, error = new { info = $"No rates before {rows[0].Date:yyyy-MM-dd}" } }, statusCode: 404);
        }
        row = rows.Last(r => r.Date <= date);
    }
    var rates = new SortedDictionary<string, decimal> { ["EUR"] = 1M };
    for (var i = 0; i < currencies.Length; i++)
    {
        if (row.Rates[i].Length > 0)
        {
            rates[currencies[i]] = decimal.Parse(row.Rates[i], CultureInfo.InvariantCulture);
        }
    }
    return Results.Json(new { @base = "EUR", date = row.Date.ToString("yyyy-MM-dd"), rates });
});

app.Run();
