// Stand-in for the central bank's (TCMB) rate service that Helper.MBDovizCek asks: a small local HTTP server that
// serves today.xml (the latest rates) and {yyyyMM}/{ddMMyyyy}.xml (the rates of that day, or 404) in the format the
// code reads (/Tarih_Date/Currency[@Kod]/ForexBuying), from a rates file (kurlar.csv: Tarih,Kod,ForexBuying).
using System.Globalization;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace TcmbServer
{
    public static class Program
    {
        public static HttpListener Start(string baseUrl, string ratesFile)
        {
            var rates = File.ReadAllLines(ratesFile).Skip(1).Select(l => l.Split(','))
                .Select(p => (Tarih: DateTime.ParseExact(p[0], "yyyy-MM-dd", CultureInfo.InvariantCulture), Kod: p[1], Kur: p[2])).ToList();
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl.TrimEnd('/') + "/");
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { break; }
                    string file = context.Request.Url.Segments.Last();
                    DateTime? date = file == "today.xml"
                        ? rates.Where(r => r.Tarih <= DateTime.Today).Max(r => (DateTime?)r.Tarih)
                        : DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file), "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : null;
                    var day = rates.Where(r => r.Tarih == date).ToList();
                    if (day.Count == 0) context.Response.StatusCode = 404;
                    else
                    {
                        // Each Currency carries only Kod, CurrencyCode and ForexBuying. The real
                        // bulletin also lists Unit, the currency names, and the selling and
                        // banknote rates.
                        var xml = new XElement("Tarih_Date", new XAttribute("Tarih", date.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)),
                            day.Select(r => new XElement("Currency", new XAttribute("Kod", r.Kod), new XAttribute("CurrencyCode", r.Kod), new XElement("ForexBuying", r.Kur))));
                        byte[] body = Encoding.UTF8.GetBytes(new XDocument(xml).ToString());
                        context.Response.ContentType = "text/xml";
                        context.Response.OutputStream.Write(body);
                    }
                    context.Response.Close();
                }
            });
            return listener;
        }

        public static void Main(string[] args)
        {
            string baseUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:5180/kurlar";
            Start(baseUrl, args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "kurlar.csv"));
            Console.WriteLine($"TCMB stand-in serving {baseUrl}/today.xml; Ctrl+C stops it");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
