using Resto.Front.Api.PellaDex.Exceptions;
using Resto.Front.Api.PellaDex.Services.Objects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Resto.Front.Api.PellaDex.Services.Abstract
{
    /// <summary>
    /// Calls to the promo service. A promo is reserved by a scanned or typed code, then closed with
    /// the order total or cancelled by reservation id. The promo list is used for mapping to local
    /// discounts.
    /// </summary>
    public interface IClientService
    {
        /// <summary>
        /// Создание заказа
        /// </summary>
        /// <param name="code">Код для проверки заказа</param>
        /// <exception cref="PellaDexServiceException">Сервис вернул ошибку</exception>
        Task<CreateOrderResponse> CreateOrder(string code);

        /// <summary>
        /// Отменить заказ
        /// </summary>
        /// <param name="orderId">Id заказа</param>
        Task<string> CancelOrder(int orderId);

        /// <summary>
        /// Провести заказ
        /// </summary>
        /// <param name="orderId">Id заказа</param>
        /// <param name="request">Запрос проведения заказа</param>
        Task<string> ConfirmOrder(int orderId, ConfirmOrderRequest request);

        /// <summary>
        /// Список скидок сервиса
        /// </summary>
        Task<List<KeyItem>> GetPromoList();

        /// <summary>
        /// Создать заказ по ручному вводу
        /// </summary>
        Task<CreateOrderResponse> GetReservedId(string code);
    }
}
