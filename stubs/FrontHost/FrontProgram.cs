// Stand-in of the front program (POS) that loads the plugin: it implements the plugin API of
// stubs/Resto.Front.Api in memory and takes typed commands in place of the cashier's screen.
// It grants no licence: the module licence is the real front program's to check.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using log4net;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.PellaDex;
using Resto.Front.Api.UI;

namespace FrontHost
{
    public class FrontProgram : IOperationService, IViewManager, INotificationService, IPluginIntegrationService, IServiceProvider
    {
        private readonly string _configsDirectory;
        private readonly TextReader _input;
        private readonly TextWriter _output;
        private readonly List<DiscountType> _discountTypes = new List<DiscountType>();
        private readonly List<string> _pins = new List<string>();
        private readonly List<Order> _orders = new List<Order>();

        public FrontProgram(string configsDirectory, TextReader input, TextWriter output)
        {
            _configsDirectory = configsDirectory;
            _input = input;
            _output = output;
        }

        public Dictionary<string, Action<(IOrder order, IOperationService os, IViewManager vm)>> OrderEditButtons { get; } =
            new Dictionary<string, Action<(IOrder order, IOperationService os, IViewManager vm)>>();

        public Dictionary<string, Action<(IViewManager vm, IReceiptPrinter printer)>> PluginsMenuButtons { get; } =
            new Dictionary<string, Action<(IViewManager vm, IReceiptPrinter printer)>>();

        public Notification<(string barcode, IOrder order, IOperationService os, IViewManager vm)> BarcodeScanned { get; } =
            new Notification<(string barcode, IOrder order, IOperationService os, IViewManager vm)>();

        public Notification<(CardInputDialogResult card, IOrder order, IOperationService os)> CardSlided { get; } =
            new Notification<(CardInputDialogResult card, IOrder order, IOperationService os)>();

        public Notification<IOrder> OrderChangedNotification { get; } = new Notification<IOrder>();

        public Order CurrentOrder { get; private set; }

        public Plugin Plugin { get; private set; }

        /// <summary>
        /// Hands the API to the plugin through PluginContext and constructs it, as the front does.
        /// </summary>
        public void Start(ILog log)
        {
            PluginContext.Log = log;
            PluginContext.Operations = this;
            PluginContext.Services = this;
            PluginContext.Notifications = this;
            Plugin = new Plugin();
        }

        /// <summary>
        /// Runs one command line; false at "quit" or at the end of input.
        /// </summary>
        public bool Execute(string line)
        {
            if (line == null || line.Trim() == "quit")
                return false;
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            var argument = parts.Length > 1 ? parts[1] : string.Empty;
            var needsOrder = new[] { "button", "scan", "card", "close", "delete", "show" }.Contains(parts[0]);
            if (needsOrder && CurrentOrder == null)
            {
                _output.WriteLine("[front] no order: open one with 'order <sum>'");
                return true;
            }
            try
            {
                switch (parts[0])
                {
                    case "discount":
                        _discountTypes.Add(new DiscountType { Id = Guid.NewGuid(), Name = argument, IsActive = true });
                        break;
                    case "user":
                        _pins.Add(argument);
                        break;
                    case "order":
                        CurrentOrder = new Order(_orders.Count + 1, decimal.Parse(argument, CultureInfo.InvariantCulture));
                        _orders.Add(CurrentOrder);
                        _output.WriteLine($"[front] order {CurrentOrder.Number} opened");
                        break;
                    case "button":
                        if (!OrderEditButtons.TryGetValue(argument, out var button))
                            goto default;
                        button((CurrentOrder, this, this));
                        break;
                    case "menu":
                        if (!PluginsMenuButtons.TryGetValue(argument, out var menuButton))
                            goto default;
                        // The receipt printer is passed as null here, whereas the front program
                        // hands a menu button the printer it should print on.
                        menuButton((this, null));
                        break;
                    case "scan":
                        _output.WriteLine($"[front] scan claimed: {BarcodeScanned.Raise((argument, CurrentOrder, this, this))}");
                        break;
                    case "card":
                        var card = new CardInputDialogResult { Track2 = argument, FullCardTrack = argument };
                        _output.WriteLine($"[front] card claimed: {CardSlided.Raise((card, CurrentOrder, this))}");
                        break;
                    case "close":
                    case "delete":
                        CurrentOrder.Status = parts[0] == "close" ? OrderStatus.Closed : OrderStatus.Deleted;
                        CurrentOrder.CloseTime = parts[0] == "close" ? DateTime.Now : (DateTime?)null;
                        OrderChangedNotification.Raise(CurrentOrder);
                        _output.WriteLine($"[front] order {CurrentOrder.Number} {CurrentOrder.Status}");
                        break;
                    case "show":
                        _output.WriteLine($"[order] {CurrentOrder.Number}, sum {CurrentOrder.ResultSum}, {CurrentOrder.Status}, discounts: " +
                            string.Join(", ", CurrentOrder.AppliedDiscounts.Select(x => x.Discount.DiscountType.Name)) + ", external data: " +
                            string.Join(", ", CurrentOrder.ExternalData.Select(x => $"{x.Key}={x.Value}")));
                        break;
                    default:
                        _output.WriteLine($"[front] unknown command or caption: {line}");
                        break;
                }
            }
            catch (Exception e)
            {
                // What a button throws is shown to the cashier, and the front goes on.
                _output.WriteLine($"[front] {e.GetType().Name}: {e.Message}");
            }
            return true;
        }

        #region IOperationService

        /// <summary>
        /// The icon geometry is dropped and only the caption and callback are kept, whereas the
        /// front program draws the button's icon from that geometry.
        /// </summary>
        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback, string iconGeometry)
        {
            OrderEditButtons.Add(caption, callback);
            return new Registration(() => OrderEditButtons.Remove(caption));
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback)
        {
            PluginsMenuButtons.Add(caption, callback);
            return new Registration(() => PluginsMenuButtons.Remove(caption));
        }

        public void AddNotificationMessage(string message, string source)
        {
            _output.WriteLine($"[notification] {source}: {message}");
        }

        public void AddWarningMessage(string message, string source)
        {
            _output.WriteLine($"[warning] {source}: {message}");
        }

        public IReadOnlyList<DiscountType> GetDiscountTypes()
        {
            return _discountTypes;
        }

        public ICredentials AuthenticateByPin(string pin)
        {
            if (!_pins.Contains(pin))
                throw new UnauthorizedAccessException("Пользователь с таким PIN-кодом не найден");
            return new Credentials();
        }

        public IEditSession CreateEditSession()
        {
            return new EditSession();
        }

        public IOrder GetOrderById(Guid orderId)
        {
            return _orders.First(x => x.Id == orderId);
        }

        /// <summary>
        /// The credentials are ignored and the discounts are added to the orders as they are,
        /// whereas the front program makes the change in the name of the user those credentials
        /// stand for.
        /// </summary>
        public void SubmitChanges(ICredentials credentials, IEditSession session)
        {
            foreach (var (discountType, order) in ((EditSession)session).Discounts)
                ((Order)order).Discounts.Add(new OrderDiscountItem { Discount = new OrderDiscount { DiscountType = discountType } });
        }

        /// <summary>
        /// The isPublic flag and the credentials are ignored, whereas the front program records the
        /// external data in the name of the user those credentials stand for.
        /// </summary>
        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials)
        {
            ((Order)order).ExternalData[key] = value;
        }

        public string TryGetOrderExternalDataByKey(IOrder order, string key)
        {
            return ((Order)order).ExternalData.TryGetValue(key, out var value) ? value : null;
        }

        #endregion

        #region IViewManager

        public IInputDialogResult ShowInputDialog(string title, InputDialogTypes types)
        {
            var answer = Ask(title);
            if (answer == null)
                return null;
            return types == InputDialogTypes.Number && long.TryParse(answer, out var number)
                ? new NumberInputDialogResult { Number = number }
                : (IInputDialogResult)new StringInputDialogResult { Result = answer };
        }

        public IInputDialogResult ShowExtendedKeyboardDialog(string title, string initialText, bool isPassword)
        {
            var answer = Ask(title);
            if (answer == null)
                return null;
            return answer.StartsWith("scan ")
                ? new BarcodeInputDialogResult { Barcode = answer.Substring(5) }
                : (IInputDialogResult)new StringInputDialogResult { Result = answer };
        }

        public void ShowErrorPopup(string message)
        {
            _output.WriteLine($"[error popup] {message.Replace(Environment.NewLine, " ")}");
        }

        public void ChangeProgressBarMessage(string message)
        {
            _output.WriteLine($"[progress] {message}");
        }

        /// <summary>
        /// Prints the dialog's title and reads its answer from the next line; empty cancels.
        /// </summary>
        private string Ask(string title)
        {
            _output.WriteLine($"[dialog] {title}");
            var answer = _input.ReadLine();
            return string.IsNullOrEmpty(answer) ? null : answer;
        }

        #endregion

        #region INotificationService, IPluginIntegrationService

        INotification<(string barcode, IOrder order, IOperationService os, IViewManager vm)> INotificationService.OrderEditBarcodeScanned => BarcodeScanned;

        INotification<(CardInputDialogResult card, IOrder order, IOperationService os)> INotificationService.OrderEditCardSlided => CardSlided;

        IObservable<IOrder> INotificationService.OrderChanged => OrderChangedNotification;

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IPluginIntegrationService) ? this : null;
        }

        public string GetConfigsDirectoryPath()
        {
            return _configsDirectory;
        }

        #endregion
    }

    public class Order : IOrder
    {
        public Order(int number, decimal resultSum)
        {
            Number = number;
            ResultSum = resultSum;
        }

        public Guid Id { get; } = Guid.NewGuid();

        public int Number { get; }

        public OrderStatus Status { get; set; }

        public decimal ResultSum { get; }

        public DateTime? CloseTime { get; set; }

        public List<OrderDiscountItem> Discounts { get; } = new List<OrderDiscountItem>();

        public IReadOnlyList<OrderDiscountItem> AppliedDiscounts => Discounts;

        public Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// An event that its handlers may claim; handlers are asked in turn until one claims it.
    /// </summary>
    public class Notification<T> : INotification<T>, IObservable<T>
    {
        private readonly List<Func<T, bool>> _handlers = new List<Func<T, bool>>();

        public int Count => _handlers.Count;

        public IDisposable Subscribe(Func<T, bool> handler)
        {
            _handlers.Add(handler);
            return new Registration(() => _handlers.Remove(handler));
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return Subscribe(x =>
            {
                observer.OnNext(x);
                return false;
            });
        }

        public bool Raise(T value)
        {
            return _handlers.ToList().Any(handler => handler(value));
        }
    }

    internal class Registration : IDisposable
    {
        private readonly Action _release;

        public Registration(Action release)
        {
            _release = release;
        }

        public void Dispose()
        {
            _release();
        }
    }

    internal class EditSession : IEditSession
    {
        public List<(DiscountType, IOrder)> Discounts { get; } = new List<(DiscountType, IOrder)>();

        public void AddDiscount(DiscountType discountType, IOrder order)
        {
            Discounts.Add((discountType, order));
        }
    }

    internal class Credentials : ICredentials
    {
    }
}
