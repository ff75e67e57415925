/*
 * Drives the plugin through FrontHost's FrontProgram against a local PromoServer that serves a
 * JSON data file. Each test gets a fresh temporary directory, free port and server from the
 * constructor, and Dispose tears them down. Start writes the XML config and StartFront builds the
 * front, feeding it scripted dialog answers and semicolon-separated setup commands. Assertions
 * read the front's output lines and handler registries, and the server's recorded requests and
 * reservations.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using FrontHost;
using log4net;
using log4net.Appender;
using log4net.Config;
using PromoService;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.PellaDex.Configuration;
using Resto.Front.Api.PellaDex.Services;
using Resto.Front.Api.PellaDex.Services.Abstract;
using Xunit;

// PluginContext is static: one plugin at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Resto.Front.Api.PellaDex.Tests
{
    /// <summary>
    /// The plugin as FrontHost joins it, against PromoService on a free loopback port.
    /// </summary>
    public sealed class PluginTests : IDisposable
    {
        /// <summary>
        /// The binding maps service key minus-10 to the front discount named Скидка 10%. Setup
        /// creates that discount, a user whose PIN 1234 matches the config's iiko-auth-pin, and an
        /// order of 500.
        /// </summary>
        private const string Binding = "<discount-binding id='1' service-discount-key='minus-10' iiko-discount-key='Скидка 10%' />";
        private const string Setup = "discount Скидка 10%;user 1234;order 500";
        /// <summary>
        /// This file sits beside the plugin assembly and so is shared by every test; the
        /// constructor and Dispose delete it so one test's JSON never reaches the next.
        /// </summary>
        private static readonly string JsonSettingsPath = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "PellaDex.json");
        private readonly string _directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _configPath;
        private readonly string _serviceUrl;
        private readonly PromoServer _service;
        private readonly StringWriter _output = new StringWriter();
        private FrontProgram _front;

        public PluginTests()
        {
            Directory.CreateDirectory(_directory);
            File.Delete(JsonSettingsPath);
            _configPath = Path.Combine(_directory, "pellaDexPluginConfig.xml");
            // Binding port 0 lets the system choose a free loopback port, which is released at
            // once for PromoServer to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _serviceUrl = $"http://127.0.0.1:{port}";
            var data = Path.Combine(_directory, "promos.json");
            // Token t matches the config's auth-token. QR-1 and manual code 111 both resolve to
            // minus-10, while 222 resolves to unbound, which no binding maps.
            File.WriteAllText(data, "{token:'t',promos:[{key:'minus-10',name:'-10%',warning:'Только сегодня'},{key:'unbound',name:'?'}]," +
                "codes:{'QR-1':'minus-10'},manualCodes:{'111':'minus-10','222':'unbound'}}");
            _service = new PromoServer(port, data);
            _service.Start();
        }

        public void Dispose()
        {
            // The plugin is disposed only if the test started a front.
            _front?.Plugin.Dispose();
            _service.Dispose();
            File.Delete(JsonSettingsPath);
            Directory.Delete(_directory, true);
        }

        /// <summary>
        /// The whole output is trimmed, split on newlines and the last piece trimmed again to drop
        /// a trailing carriage return. For example, "a\r\nb\r\n" gives "b".
        /// </summary>
        private string LastLine => _output.ToString().Trim().Split('\n').Last().Trim();

        /// <summary>
        /// Answers are newline-separated dialog replies; a null serviceUrl points the config at
        /// this test's server.
        /// </summary>
        private FrontProgram Start(string answers = "", string bindings = Binding, string setup = Setup, string serviceUrl = null)
        {
            File.WriteAllText(_configPath, $"<SerializableConfig><service-url>{serviceUrl ?? _serviceUrl}</service-url><auth-token>t</auth-token>" +
                $"<iiko-auth-pin>1234</iiko-auth-pin><discount-bindings>{bindings}</discount-bindings></SerializableConfig>");
            return StartFront(answers, setup);
        }

        private FrontProgram StartFront(string answers = "", string setup = Setup)
        {
            // The answers text becomes the front's input, one line per dialog; with no answers the
            // number dialog is cancelled, which CancelledNumberDialogFailsTheFrontsAction relies
            // on.
            _front = new FrontProgram(_directory, new StringReader(answers), _output);
            _front.Start(LogManager.GetLogger(typeof(PluginTests)));
            foreach (var command in setup.Split(';'))
                _front.Execute(command);
            return _front;
        }

        private static void AssertDiscounted(Order order, string promoReserveId)
        {
            Assert.Equal("Скидка 10%", order.AppliedDiscounts.Single().Discount.DiscountType.Name);
            Assert.Equal(promoReserveId, order.ExternalData["PromoReserveId"]);
        }

        [Fact]
        public void StartRegistersEverythingAndDisposeReleasesIt()
        {
            var front = Start();
            Assert.Equal(new[] { "ВСЕМ ЕДА", "ВСЕМ ЕДА QR" }, front.OrderEditButtons.Keys);
            Assert.Equal(new[] { "ВСЕМ ЕДА - Настройки" }, front.PluginsMenuButtons.Keys);
            // One handler each for barcode scans, card slides and order changes; Dispose must
            // bring all three counts back to zero.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { front.BarcodeScanned.Count, front.CardSlided.Count, front.OrderChangedNotification.Count });
            Assert.Contains("[notification] ВСЕМ ЕДА: Плагин 'ВСЕМ ЕДА' успешно запущен v.", _output.ToString());

            front.Plugin.Dispose();

            Assert.Empty(front.OrderEditButtons);
            Assert.Empty(front.PluginsMenuButtons);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { front.BarcodeScanned.Count, front.CardSlided.Count, front.OrderChangedNotification.Count });
        }

        [Fact]
        public void TypedNumberReservesAndAppliesTheBoundDiscount()
        {
            var front = Start("111");
            front.Execute("button ВСЕМ ЕДА");

            AssertDiscounted(front.CurrentOrder, "1");
            Assert.Contains("[warning] ВСЕМ ЕДА: Предупреждение Только сегодня", _output.ToString());
            // A typed number leaves the reservation open; only deleting or closing the order moves
            // it on.
            Assert.Equal("open", _service.Reservations.Single().State);
        }

        [Fact]
        public void ScannedQrAppliesTheDiscountAndAnyOtherBarcodeIsLeftUnclaimed()
        {
            var front = Start();
            front.Execute("scan 4601234567890");
            // A plain barcode is not claimed and sends nothing to the service; only the URL form
            // below is.
            Assert.Equal("[front] scan claimed: False", LastLine);
            Assert.Empty(_service.Requests);

            front.Execute("scan https://pelladex.example/qr/QR-1");
            Assert.Equal("[front] scan claimed: True", LastLine);
            AssertDiscounted(front.CurrentOrder, "1");
        }

        [Fact]
        public void QrDialogAppliesTheDiscount()
        {
            // The QR dialog's answer is the scan command itself.
            var front = Start("scan https://pelladex.example/qr/QR-1");
            front.Execute("button ВСЕМ ЕДА QR");

            AssertDiscounted(front.CurrentOrder, "1");
        }

        [Fact]
        public void SlidedCardIsLeftUnclaimedAndItsTrackIsNotLogged()
        {
            // The memory appender collects events only until ResetConfiguration, so later tests
            // log nothing into it.
            var log = new MemoryAppender();
            var repository = LogManager.GetRepository(typeof(PluginTests).Assembly);
            BasicConfigurator.Configure(repository, log);
            var front = Start();
            front.Execute("card ;1234=5678?");
            repository.ResetConfiguration();

            Assert.Equal("[front] card claimed: False", LastLine);
            Assert.Empty(_service.Requests);
            Assert.DoesNotContain(log.GetEvents(), x => x.RenderedMessage.Contains("1234=5678"));
            Assert.Contains(log.GetEvents(), x => x.RenderedMessage == "HandleCardSlidedEvent");
        }

        [Fact]
        public void DeletingCancelsTheReservationAndClosingConfirmsIt()
        {
            // One answer for each of the two number dialogs.
            var front = Start("111\n111");
            front.Execute("button ВСЕМ ЕДА");
            front.Execute("delete");
            Assert.Equal("cancelled", _service.Reservations[0].State);

            front.Execute("order 700");
            front.Execute("button ВСЕМ ЕДА");
            front.Execute("close");
            var reservation = _service.Reservations[1];
            // The second reservation closes with the reopened order's total of 700 and number 2.
            Assert.Equal(("closed", 700m, 2), (reservation.State, reservation.Total, reservation.Number));
        }

        [Fact]
        public void CancelledNumberDialogFailsTheFrontsAction()
        {
            var front = Start();

            // The button handler is called directly so its exception reaches Assert.Throws, and no
            // request is made before the cancelled dialog.
            Assert.Throws<PaymentActionFailedException>(() => front.OrderEditButtons["ВСЕМ ЕДА"]((front.CurrentOrder, front, front)));
            Assert.Empty(_service.Requests);
        }

        /// <summary>
        /// Each row breaks one precondition in turn: an unknown code, a code whose key has no
        /// binding, no front discount, no bindings, and no user with the PIN.
        /// </summary>
        [Theory]
        [InlineData("333", Binding, Setup, "Код 333 не найден")]
        [InlineData("222", Binding, Setup, "В конфигурации не найдена привязка с серверной скидки unbound")]
        [InlineData("111", Binding, "user 1234;order 500", "В системе не найдена скидка Скидка 10%")]
        [InlineData("111", "", Setup, "Не определена привязка скидок")]
        [InlineData("111", Binding, "discount Скидка 10%;order 500", "Пользователь с таким PIN-кодом не найден")]
        public void FailedCheckShowsItsPopupAndAppliesNothing(string number, string bindings, string setup, string popup)
        {
            var front = Start(number, bindings, setup);
            front.Execute("button ВСЕМ ЕДА");

            Assert.Equal("[error popup] " + popup, LastLine);
            Assert.Empty(front.CurrentOrder.AppliedDiscounts);
        }

        [Fact]
        public void DiscountAlreadyOnTheOrderIsNotAppliedTwice()
        {
            var front = Start("111");
            front.Execute("button ВСЕМ ЕДА");
            front.Execute("scan https://pelladex.example/qr/QR-1");

            // The QR scan finds the discount already applied by the typed number and only shows a
            // popup.
            Assert.Contains("[error popup] В заказе уже присутствует скидка Скидка 10%", _output.ToString());
            Assert.Single(front.CurrentOrder.AppliedDiscounts);
        }

        [Fact]
        public void MissingXmlSettingsGetDefaultsWritten()
        {
            // No XML is written first, so the plugin starts without a config file.
            StartFront();

            var xml = File.ReadAllText(_configPath);
            Assert.Contains("<service-url>https://api.promo-service.example</service-url>", xml);
            Assert.Contains("<iiko-auth-pin>1111</iiko-auth-pin>", xml);
        }

        [Fact]
        public void CorruptedXmlSettingsAreBackedUpThenDefaulted()
        {
            File.WriteAllText(_configPath, "<SerializableConfig><service-url>");
            StartFront();

            // The broken file is kept unchanged under a name beginning pellaDexPluginConfig.xml.2,
            // and a default config replaces it.
            Assert.Equal("<SerializableConfig><service-url>", File.ReadAllText(Directory.GetFiles(_directory, "pellaDexPluginConfig.xml.2*").Single()));
            Assert.Contains("<service-url>https://api.promo-service.example</service-url>", File.ReadAllText(_configPath));
        }

        [Fact]
        public void JsonSettingsBesideThePluginWinOverTheXml()
        {
            File.WriteAllText(JsonSettingsPath, $"{{ServiceUrl:'{_serviceUrl}',AuthToken:'t',IikoAuthPin:'1234'," +
                "IIKOServerAPIPass:[{Id:1,ServiceDiscountKey:'minus-10',IikoDiscountKey:'Скидка 10%'}]}");
            // The XML points at port 9 and has no bindings, so the discount can apply only through
            // the URL and binding in the JSON.
            var front = Start("111", "", serviceUrl: "http://127.0.0.1:9");
            front.Execute("button ВСЕМ ЕДА");

            AssertDiscounted(front.CurrentOrder, "1");
        }

        [Fact]
        public void JsonSettingsWithoutBindingsTakeNewOnes()
        {
            File.WriteAllText(JsonSettingsPath, $"{{ServiceUrl:'{_serviceUrl}'}}");
            // No front is started here, so the log it would set is assigned directly. The
            // constructor is non-public, so it is reached by reflection.
            PluginContext.Log = LogManager.GetLogger(typeof(PluginTests));
            var settings = (IConfigService)Activator.CreateInstance(typeof(SettingsService), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { _directory }, null);
            settings.DiscountBindings.Add(new DiscountBinding { Id = 1, ServiceDiscountKey = "minus-10", IikoDiscountKey = "Скидка 10%" });

            // The JSON held no bindings; Save must succeed and write the added one into it.
            Assert.True(settings.Save());
            Assert.Contains("minus-10", File.ReadAllText(JsonSettingsPath));
        }
    }
}
