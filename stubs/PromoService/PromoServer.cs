// Replacement of the promo web service that the plugin calls: it reserves promos by QR code or
// typed reservation number from its data file, and closes or cancels the reservations, in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PromoService
{
    public class PromoServer : IDisposable
    {
        private const string Api = "/admin/api/iiko/";
        private readonly HttpListener _listener = new HttpListener();
        private readonly PromoData _data;

        public PromoServer(int port, string dataFile)
        {
            _data = JsonConvert.DeserializeObject<PromoData>(File.ReadAllText(dataFile));
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public List<Reservation> Reservations { get; } = new List<Reservation>();

        /// <summary>
        /// Each request as "METHOD path -> status", in order.
        /// </summary>
        public List<string> Requests { get; } = new List<string>();

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                var request = context.Request;
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var (status, reply) = Handle(request.HttpMethod, request.Url.AbsolutePath, request.Headers["Authorization"], body);
                var json = JsonConvert.SerializeObject(reply);
                Requests.Add($"{request.HttpMethod} {request.Url.AbsolutePath} -> {status}");
                Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} -> {status} {json}");
                var bytes = Encoding.UTF8.GetBytes(json);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (int, object) Handle(string method, string path, string authorization, string body)
        {
            if (authorization != _data.Token)
                return Error(401, "Неверный токен авторизации");
            if (method == "GET" && path == Api + "promo")
                return (200, _data.Promos.Select(x => new { key = x.Key, name = x.Name }));

            var reserve = Regex.Match(path, "^" + Api + "promo-reserve/(code|manual-code)/([^/]+)$");
            if (method == "GET" && reserve.Success)
                return Reserve(reserve.Groups[1].Value == "manual-code", Uri.UnescapeDataString(reserve.Groups[2].Value));

            var change = Regex.Match(path, "^" + Api + @"promo-reserve/(\d+)/(close|cancel)$");
            if (method == "PUT" && change.Success)
            {
                var reservation = Reservations.FirstOrDefault(x => x.Id == int.Parse(change.Groups[1].Value));
                if (reservation == null)
                    return Error(404, "Бронь не найдена");
                if (reservation.State != "open")
                    return Error(409, $"Бронь {reservation.Id} уже {(reservation.State == "closed" ? "проведена" : "отменена")}");
                var close = change.Groups[2].Value == "close";
                if (close)
                {
                    var request = JObject.Parse(body);
                    reservation.Total = request.Value<decimal>("total");
                    reservation.Number = request.Value<int>("number");
                    reservation.Time = request.Value<DateTime>("time");
                }
                reservation.State = close ? "closed" : "cancelled";
                return (200, new { promoReserveId = reservation.Id, state = reservation.State });
            }
            return Error(404, "Неизвестный запрос");
        }

        /// <summary>
        /// A code that names no promo is 404; one whose reservation is open or closed is 409; a
        /// cancelled one may be reserved again.
        /// </summary>
        private (int, object) Reserve(bool manual, string code)
        {
            var codes = manual ? _data.ManualCodes : _data.Codes;
            if (!codes.TryGetValue(code, out var promoKey))
                return Error(404, $"Код {code} не найден");
            if (Reservations.Any(x => x.Manual == manual && x.Code == code && x.State != "cancelled"))
                return Error(409, $"Код {code} уже использован");
            var promo = _data.Promos.First(x => x.Key == promoKey);
            var reservation = new Reservation { Id = Reservations.Count + 1, Manual = manual, Code = code, PromoKey = promoKey, State = "open" };
            Reservations.Add(reservation);
            return (200, new { promoReserveId = reservation.Id, promoKey, warning = promo.Warning });
        }

        private static (int, object) Error(int status, string text)
        {
            return (status, new { errors = text });
        }
    }

    public class Reservation
    {
        public int Id { get; set; }

        public bool Manual { get; set; }

        public string Code { get; set; }

        public string PromoKey { get; set; }

        /// <summary>
        /// open, closed or cancelled.
        /// </summary>
        public string State { get; set; }

        public decimal Total { get; set; }

        public int Number { get; set; }

        public DateTime Time { get; set; }
    }

    public class PromoData
    {
        public string Token { get; set; }

        public List<Promo> Promos { get; set; }

        /// <summary>
        /// QR code → promo key.
        /// </summary>
        public Dictionary<string, string> Codes { get; set; }

        /// <summary>
        /// Typed reservation number → promo key.
        /// </summary>
        public Dictionary<string, string> ManualCodes { get; set; }
    }

    public class Promo
    {
        public string Key { get; set; }

        public string Name { get; set; }

        public string Warning { get; set; }
    }
}
