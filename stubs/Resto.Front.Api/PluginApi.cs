// Stand-in of the front program's plugin API (Resto.Front.Api): only the types and members that the
// plugin calls. The front program implements them; here stubs/FrontHost does.
using System;
using System.Collections.Generic;
using log4net;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>
    /// What the front program hands to its plugins; the front sets it before constructing a plugin.
    /// </summary>
    public static class PluginContext
    {
        public static ILog Log { get; set; }

        public static IOperationService Operations { get; set; }

        public static IServiceProvider Services { get; set; }

        public static INotificationService Notifications { get; set; }
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface IOperationService
    {
        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback, string iconGeometry);

        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);

        void AddNotificationMessage(string message, string source);

        void AddWarningMessage(string message, string source);

        IReadOnlyList<DiscountType> GetDiscountTypes();

        /// <exception cref="UnauthorizedAccessException">No user has this PIN.</exception>
        ICredentials AuthenticateByPin(string pin);

        IEditSession CreateEditSession();

        IOrder GetOrderById(Guid orderId);

        void SubmitChanges(ICredentials credentials, IEditSession session);

        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials);

        /// <summary>
        /// The value stored on the order under the key, or null.
        /// </summary>
        string TryGetOrderExternalDataByKey(IOrder order, string key);
    }

    public interface IEditSession
    {
        void AddDiscount(DiscountType discountType, IOrder order);
    }

    public interface INotificationService
    {
        /// <summary>
        /// A barcode scanned on the order-edit screen: barcode, order, operations, view.
        /// </summary>
        INotification<(string barcode, IOrder order, IOperationService os, IViewManager vm)> OrderEditBarcodeScanned { get; }

        INotification<(CardInputDialogResult card, IOrder order, IOperationService os)> OrderEditCardSlided { get; }

        /// <summary>
        /// An order as it stands after a change, its status among others.
        /// </summary>
        IObservable<IOrder> OrderChanged { get; }
    }

    /// <summary>
    /// An event that its handlers may claim: a handler returns true when it has handled it.
    /// </summary>
    public interface INotification<out T>
    {
        IDisposable Subscribe(Func<T, bool> handler);
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(uint moduleId)
        {
            ModuleId = moduleId;
        }

        public uint ModuleId { get; }
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown by a plugin to stop the operation in progress; the front shows its message.
    /// </summary>
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message)
        {
        }
    }
}

namespace Resto.Front.Api.Extensions
{
    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
    }
}

namespace Resto.Front.Api.Data.Common
{
    public class DiscountType
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Closed,
        Deleted
    }

    public interface IOrder
    {
        Guid Id { get; }

        int Number { get; }

        OrderStatus Status { get; }

        decimal ResultSum { get; }

        DateTime? CloseTime { get; }

        IReadOnlyList<OrderDiscountItem> AppliedDiscounts { get; }
    }

    public class OrderDiscountItem
    {
        public OrderDiscount Discount { get; set; }
    }

    public class OrderDiscount
    {
        public DiscountType DiscountType { get; set; }
    }
}

namespace Resto.Front.Api.Data.View
{
    public enum InputDialogTypes
    {
        Number,
        String
    }

    public interface IInputDialogResult
    {
    }

    public class NumberInputDialogResult : IInputDialogResult
    {
        public long Number { get; set; }
    }

    public class StringInputDialogResult : IInputDialogResult
    {
        public string Result { get; set; }
    }

    public class BarcodeInputDialogResult : IInputDialogResult
    {
        public string Barcode { get; set; }
    }

    public class CardInputDialogResult : IInputDialogResult
    {
        public string Track1 { get; set; }

        public string Track2 { get; set; }

        public string Track3 { get; set; }

        public string FullCardTrack { get; set; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <returns>The result, or null when the dialog is cancelled.</returns>
        IInputDialogResult ShowInputDialog(string title, InputDialogTypes types);

        /// <returns>A typed (StringInputDialogResult) or scanned (BarcodeInputDialogResult) text, or null when cancelled.</returns>
        IInputDialogResult ShowExtendedKeyboardDialog(string title, string initialText, bool isPassword);

        void ShowErrorPopup(string message);

        void ChangeProgressBarMessage(string message);
    }

    public interface IReceiptPrinter
    {
    }
}
