using System;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.PellaDex.Services.Abstract;
using Resto.Front.Api.PellaDex.Services.Objects;

namespace Resto.Front.Api.PellaDex
{
    /// <summary>
    /// Confirms the promo reservation of an order when the order is closed and cancels it when the
    /// order is deleted. Orders without the external data "PromoReserveId" are left alone.
    /// </summary>
    public class OrderStatusChangeNotifier : IObserver<IOrder>, IDisposable
    {
        private readonly IClientService _clientService;

        private readonly ILogService _logService;

        private readonly IDisposable _subscription;

        public OrderStatusChangeNotifier(IClientService clientService, ILogService logService)
        {
            _clientService = clientService;
            _logService = logService;
            _subscription = PluginContext.Notifications.OrderChanged.Subscribe(this);
        }

        /// <summary>
        /// Обработка изменения заказа
        /// </summary>
        public void OnNext(IOrder order)
        {
            if (order.Status != OrderStatus.Closed && order.Status != OrderStatus.Deleted)
                return;

            // BindDiscountToOrder stores the reservation id on the order under this key.
            var promoReserveId = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "PromoReserveId");
            if (string.IsNullOrEmpty(promoReserveId))
                return;

            // A failure is logged and never thrown into the front.
            try
            {
                if (order.Status == OrderStatus.Closed)
                {
                    _logService.Info($"Заказ {order.Number} закрыт, проведение брони {promoReserveId}");

                    _clientService.ConfirmOrder(int.Parse(promoReserveId), new ConfirmOrderRequest
                    {
                        TotalSum = order.ResultSum,
                        Number = order.Number,
                        Time = order.CloseTime.Value
                    }).Wait();
                }
                else
                {
                    _logService.Info($"Заказ {order.Number} удалён, отмена брони {promoReserveId}");

                    _clientService.CancelOrder(int.Parse(promoReserveId)).Wait();
                }
            }
            catch (AggregateException ex)
            {
                _logService.Error("Ошибка проведения брони 'Всем еда'", ex.InnerException);
            }
            catch (Exception ex)
            {
                _logService.Error("Ошибка проведения брони 'Всем еда'", ex);
            }
        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }

        public void Dispose()
        {
            _subscription.Dispose();
        }
    }
}
