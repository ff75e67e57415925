/*
 * Builds the settings, log and client services, then adds two order-screen buttons, a plugins-menu
 * settings button and barcode and card-swipe subscriptions, pushing each returned disposable onto
 * one stack. Typed reservation numbers and scanned or typed codes all go to the client service,
 * block on its task, and hand the response to BindDiscountToOrder. That method maps the response's
 * promo key through the configured bindings to an active discount type, adds it under a
 * PIN-authenticated edit session and stores the reserve id on the order. Disposal detaches the
 * unhandled-exception handler and pops the stack in reverse order of registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows;
using log4net;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using Resto.Front.Api.PellaDex.Services;
using Resto.Front.Api.PellaDex.Services.Objects;
using Resto.Front.Api.PellaDex.Services.Abstract;
using Resto.Front.Api.PellaDex.ViewModels;
using Resto.Front.Api.PellaDex.Views;
using Resto.Front.Api.PellaDex.Extensions;
using Resto.Front.Api.PellaDex.Configuration;
using Resto.Front.Api.PellaDex.Exceptions;

namespace Resto.Front.Api.PellaDex
{
	/// <summary>
	/// Deriving from MarshalByRefObject lets callers in another application domain hold a reference
	/// to this instance rather than a copy.
	/// </summary>
	[PluginLicenseModuleId(21016318u)]
    public class Plugin : MarshalByRefObject, IFrontPlugin, IDisposable
    {
        /// <summary>
        /// Makes Dispose run its release work once; it is set even on the finalizer path, where
        /// nothing is released.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// A stack, so Dispose releases the last registration first: the card subscription first
        /// and the notifier last.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions = new Stack<IDisposable>();
   
        private ILogService _logService;

        private readonly IClientService _clientService;

        private readonly IConfigService _configService;
        
        /// <summary>
		/// Конструктор плагина
		/// </summary>
        public Plugin()
		{
			// A license restriction is only logged, so the constructor returns with whatever was
			// registered before it; any other exception disposes what was registered and rethrows.
			try
			{
                PluginContext.Log.Info("Начало инициализации плагина ....");

                // -- регистрируем обобщенный обработчик
                AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

                // -- операции
                var operationService = PluginContext.Operations;

                // -- каталог с конфигурационными файлами
                var configDirectory = 
                    ((IPluginIntegrationService) PluginContext.Services
                        .GetService(typeof(IPluginIntegrationService)))
                        .GetConfigsDirectoryPath();

                PluginContext.Log.Info($"Директория конфигурационного файла {configDirectory}");

                // Built first because the client service and the settings window both read their
                // configuration from it.
                _configService = new Services.SettingsService(configDirectory);

                _logService = new Services.PluginLogService();

				// Needs the config and log services, so it must come after both.
				_clientService = new Services.PellaDexClientService(_configService, _logService);

                // The notifier shares the client and log services and is pushed first, so it is
                // the last thing disposed.
                subscriptions.Push(new OrderStatusChangeNotifier(_clientService, _logService));

                // Vector path geometry used as the icon of both order-edit buttons.
                var pellaDexPath =
                    "M0,.76v30.78h30.78V.76H0ZM15.45,26.43h-.15L6.29,6.4h2.9l6.22,14.8,6.18-14.8h2.86l-9,20.02 M33.22.76v30.78h30.78V.76h-30.78ZM47.67,26.23c-2.33,0-3.81-.46-5.38-1.37l.5-2.14c1.53.88,3.2,1.33,5,1.33,2.06,0,4.31-1.11,4.31-3.24,0-4.31-9.57-3.74-9.57-9.57,0-3.430,3.39-5.15,6.64-5.15,1.75,0,3.39.31,4.69.95l-.46,2.14c-1.22-.69-2.82-.95-4.31-.95-1.79,0-3.78.84-3.78,2.71,0,4,9.57,3.51,9.57,9.5,0,3.85-3.66,5.76-7.21,5.8 M0,33.98v30.78h30.78v-30.78H0ZM20.44,47.75v2.14h-8.77v7.06h9.84v2.14h-12.47v-19.45h12.7l-.53,2.17h-9.53v5.95h8.77M33.22,33.98v30.78h30.78v-30.78h-30.78ZM55.8,59.38l-.11-13.69-7.06,8.35h-.08l-7.02-8.35-.11,13.69h-2.59l.23-20.02h.11l9.46,11.29,9.42-11.29h.08l.27,20.02h-2.59";

				// Manual entry of a reservation number; see ManualInputReserveId.
				subscriptions.Push(
					operationService.AddButtonToOrderEditScreen("ВСЕМ ЕДА",
						ManualInputReserveId, pellaDexPath
					)
				);

				// -- кнопка сканирования QR кода
				subscriptions.Push(
					operationService.AddButtonToOrderEditScreen("ВСЕМ ЕДА QR",
						ScanQrCode, pellaDexPath
					)
				);

				// -- кнопка настроек в меню плагинов
				subscriptions.Push(
					operationService.AddButtonToPluginsMenu("ВСЕМ ЕДА - Настройки", SettingsCallback)
				);

                // -- добавляем обработчик обработки сканирования штрихкодов
                subscriptions.Push(PluginContext.Notifications.OrderEditBarcodeScanned
					.Subscribe(x => 
						HandleBarcodeScannedEvent(
							x.Item1, 
							x.Item2, 
							x.Item3, 
							x.Item4)
					));

                // Card swipes are subscribed only so they can be logged.
                subscriptions.Push(PluginContext.Notifications.OrderEditCardSlided.Subscribe(x => HandleCardSlidedEvent(x.Item1, x.Item2, x.Item3)));

                // The version shown in the start message is the one of the assembly that holds
                // this class.
                var assembly = Assembly.GetAssembly(typeof(Plugin));

				operationService.AddNotificationMessage(
					$"Плагин 'ВСЕМ ЕДА' успешно запущен v.{assembly.GetName().Version}", 
					"ВСЕМ ЕДА");

                PluginContext.Log.Info("Конец инициализации плагина");
			}
			catch (LicenseRestrictionException res)
			{
				// Not rethrown and nothing is disposed, so the plugin stays loaded with the
				// registrations made before the exception.
				PluginContext.Log.Error(res.Message, res);
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error(ex.ToString());
				
				// Releases the exception handler and the buttons and subscriptions pushed before
				// the failure; the bare throw keeps the original stack trace.
				Dispose(true);
				
				throw;
			}
		}

		/// <summary>
		/// Cancelling the dialog throws out of the button callback, and a result that is not a
		/// number returns silently. Otherwise the number is sent as a string to GetReservedId.
		/// Blocking on Result wraps task failures in AggregateException, which is unwrapped below.
		/// Unlike AddDiscountOrder, the outcome of BindDiscountToOrder is not reported back.
		/// </summary>
		private void ManualInputReserveId((IOrder Order, IOperationService op, IViewManager view) obj)
		{
            var keyboardResult = obj.view.ShowInputDialog("Ввод номера брони ВсемЕда", InputDialogTypes.Number);

            if (keyboardResult == null)
            {
                _logService.Info("Покупатель отказался использовать 'ВсемЕда' .");
                throw new PaymentActionFailedException("Покупатель отказался использовать 'ВсемЕда' .");
            }
            if (!(keyboardResult is NumberInputDialogResult numberInputDialogResult))
                return;
            _logService.Info($"Пользователь ввёл строку - {numberInputDialogResult.Number}");

            _logService.Info("Запрос на бронирование на сервис");
            try
            {
                CreateOrderResponse createOrderResponse = _clientService
                    .GetReservedId(numberInputDialogResult.Number.ToString()).Result;

                if (!string.IsNullOrEmpty(createOrderResponse.Warning))
                    obj.op.AddWarningMessage($"Предупреждение {createOrderResponse.Warning}", "ВСЕМ ЕДА");
                
                BindDiscountToOrder(obj, createOrderResponse);
            }
            catch (PellaDexServiceException ex)
            {
                _logService.Error("Ошибка получения скидки 'Всем еда'", ex);

                obj.view.ShowErrorPopup($"Ошибка выполнения запроса:{Environment.NewLine}{ex.Message}");
            }
            catch (AggregateException ex)
            {
                // The inner exception holds the real service or network error raised inside the
                // task.
                _logService.Error("Ошибка получения скидки 'Всем еда'", ex.InnerException);

                obj.view.ShowErrorPopup(ex.InnerException?.Message ?? "Неизвестная ошибка");
            }
            catch (Exception ex)
            {
                _logService.Error("Ошибка получения скидки 'Всем еда'", ex);

                obj.view.ShowErrorPopup(ex.Message);
            }
		}

        /// <summary>
        /// Only logs the swipe, never its track data; returning false leaves the event unclaimed by this plugin.
        /// </summary>
        private bool HandleCardSlidedEvent(CardInputDialogResult card, IOrder order, IOperationService os)
        {
            PluginContext.Log.Info("HandleCardSlidedEvent");
            
            return false;
        }
        
        /// <summary>
		/// Обработка события сканирования
		/// </summary>
		private bool HandleBarcodeScannedEvent(string barcode, IOrder order, IOperationService os, IViewManager vm)
        {
            // The progress message is set before the lookup, which may wait on the remote service.
            vm.ChangeProgressBarMessage("ВСЕМ ЕДА...Поиск...");

            PluginContext.Log.Info($"HandleBarcodeScannedEvent barcode - {barcode}");
            
            // The code is extracted from the raw scan; an empty result returns false without
            // contacting the service.
            var code = barcode.GetCode();

            if(string.IsNullOrEmpty(code))
                return false;

            // True only when the discount was actually added to the order.
            return AddDiscountOrder((order, os, vm), code);
		}

		/// <summary>
		/// Открытие окна настроек плагина
		/// </summary>
		/// <param name="obj"></param>
		private void SettingsCallback((IViewManager view, IReceiptPrinter printer) obj)
        {
			// WPF windows need an STA thread; a separate thread also lets the menu callback return
			// while the window is open.
			var thread = new Thread(ShowSettings);
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		private void ShowSettings()
		{
			// Created here because a WPF window belongs to the thread that creates it.
			var popup = new ContentWindow();
            // The view model receives the window itself along with the shared config and log
            // services.
            popup.DataContext = new SettingsViewModel(_configService, popup, PluginContext.Operations, _logService);
            popup.Topmost = true;
            popup.WindowStartupLocation = WindowStartupLocation.CenterScreen;

			// ShowDialog runs its own message loop on this thread until the window closes, and
			// then the thread ends.
			popup.ShowDialog();
		}

        /// <summary>
		/// Сканирование QR кода для скидки
		/// </summary>
		/// <param name="obj"></param>
		private void ScanQrCode((IOrder Order, IOperationService op, IViewManager view) obj)
        {
            // The dialog returns either typed text or a scanned barcode; both are handled below.
            var keyboardResult = obj.view.ShowExtendedKeyboardDialog("Отсканируйте или введите QR код для скидки", "", false);

            // A cancelled dialog throws a plain Exception out of the button callback.
            if(keyboardResult == null)
                throw new Exception("Ошибка сканирования QR кода");
            
            // Starts empty, so any other result type ends up failing the empty check below.
            var code = string.Empty;
            
            if(keyboardResult is StringInputDialogResult strQr )
                code = strQr.Result;
            
            if(keyboardResult is BarcodeInputDialogResult barQr)
                code = barQr.Barcode;

            _logService.Info($"Отсканнированный Qr код => {code}");
            
            code = code.GetCode();
            
            _logService.Info($"полученный код => {code}");
            
            // Unlike the barcode event, an unusable code throws instead of returning false.
            if(string.IsNullOrEmpty(code))
                throw new Exception("Ошибка сканирования QR кода");
			
            // -- получение скидки (для кода)
            AddDiscountOrder(obj, code);
        }

        /// <summary>
        /// Добавление скидки для заказа
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="code"></param>
        private bool AddDiscountOrder((IOrder Order, IOperationService op, IViewManager view) obj, string code)
        {
            // Every failure is logged and shown in a popup and returns false, so callers only see
            // success or failure.
            try
            {
                _logService.Info("Запрос на бронирование на сервис");
                
                // Blocks on the service task; its failures surface as AggregateException.
                CreateOrderResponse createOrderResponse = _clientService.CreateOrder(code).Result;
                
                // A warning is shown but does not stop the discount from being applied.
                if (!string.IsNullOrEmpty(createOrderResponse.Warning))
                    obj.op.AddWarningMessage($"Предупреждение {createOrderResponse.Warning}", "ВСЕМ ЕДА");

                return BindDiscountToOrder(obj, createOrderResponse);
            }
            catch (PellaDexServiceException ex)
            {
                _logService.Error("Ошибка получения скидки 'Всем еда'", ex);

                obj.view.ShowErrorPopup($"Ошибка выполнения запроса:{Environment.NewLine}{ex.Message}");
                
                return false;
            }
            catch (AggregateException ex)
            {
                _logService.Error("Ошибка получения скидки 'Всем еда'", ex.InnerException);

                obj.view.ShowErrorPopup(ex.InnerException?.Message ?? "Неизвестная ошибка");

                return false;
            }
            catch (Exception ex)
            {
                _logService.Error("Ошибка получения скидки 'Всем еда'", ex);

                obj.view.ShowErrorPopup(ex.Message);
                
                return false;
            }
        }

        /// <summary>
        /// Each check shows its own popup and returns false, in this order: no bindings, no binding
        /// for the promo key, no active discount with the bound name, discount type already on the
        /// order. Only then is the order changed.
        /// </summary>
        private bool BindDiscountToOrder((IOrder Order, IOperationService op, IViewManager view) obj,
            CreateOrderResponse createOrderResponse)
        {
            _logService.Info($"Получен ответ на бронирование, PromoReserveId => {createOrderResponse.PromoReserveId}, PromoKey => {createOrderResponse.PromoKey}");
            
            // Only active discount types can be matched; the query is evaluated at the name lookup
            // below.
            var discountTypes = PluginContext
                .Operations
                .GetDiscountTypes()
                .Where(x => x.IsActive);

            var bindingDiscounts = _configService.DiscountBindings;
            if (bindingDiscounts == null || bindingDiscounts.Any() == false)
            {
                obj.view.ShowErrorPopup("Не определена привязка скидок");
                return false;
            }

            // If several bindings share the promo key, the first one wins.
            var binding = bindingDiscounts
                .FirstOrDefault(x => x.ServiceDiscountKey == createOrderResponse.PromoKey);
            if (binding == null)
            {
                obj.view.ShowErrorPopup($"В конфигурации не найдена привязка с серверной скидки {createOrderResponse.PromoKey}");
                return false;
            }

            // Matched on exact, case-sensitive name equality with the binding's key.
            var discount = discountTypes
                .FirstOrDefault(x => x.Name == binding.IikoDiscountKey);
            if (discount == null)
            {
                obj.view.ShowErrorPopup($"В системе не найдена скидка {binding.IikoDiscountKey}");
                return false;
            }

            // Compared by discount type id, so applying the same code twice does not stack the
            // discount.
            var isDiscountAlreadyExist = obj.Order.AppliedDiscounts.Any(x => x.Discount.DiscountType.Id == discount.Id);
            if (isDiscountAlreadyExist)
            {
                obj.view.ShowErrorPopup($"В заказе уже присутствует скидка {binding.IikoDiscountKey}");
                return false;
            }

            // The credentials from the configured PIN are used both to submit the edit session and
            // to write the external data.
            var current = PluginContext.Operations.AuthenticateByPin(_configService.IikoAuthPin);
            var session = obj.op.CreateEditSession();
            // The order is re-read by id before the edit and again after submitting, so the
            // external-data call gets the order as it stands after the discount change.
            var currentOrder = obj.op.GetOrderById(obj.Order.Id);
            session.AddDiscount(discount, currentOrder);
            obj.op.SubmitChanges(current, session);
            
            var currentOrderForExternalDataSetUp = obj.op.GetOrderById(obj.Order.Id);
            // Stores the reserve id under the key PromoReserveId on the updated order.
            obj.op.AddOrderExternalData("PromoReserveId", 
                createOrderResponse.PromoReserveId, 
                true,
                currentOrderForExternalDataSetUp,
                current);
            
            return true;
        }


        /// <summary>
        /// Обобщенный обработчик
        /// </summary>
        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            PluginContext.Log.Error(args.ToString());

            // Any unhandled exception in the application domain disposes the plugin and removes
            // its buttons and subscriptions.
            Dispose(true);
        }

        /// <summary>
        /// Процедура освобождения
        /// </summary>
		private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    AppDomain.CurrentDomain.UnhandledException -= CurrentDomainUnhandledException;

                    // Popping releases registrations in reverse order.
                    while (subscriptions.Any())
                    {
                        IDisposable disposable = subscriptions.Pop();

                        // A RemotingException is ignored per item so the rest are still disposed;
                        // any other exception leaves the loop and stops it.
                        try
                        {
                            disposable.Dispose();
                        }
                        catch (RemotingException)
                        {
                        }
                    }

                    PluginContext.Log.Error("dispose");
                }
            }

            // Set even when disposing is false, so a later explicit Dispose releases nothing.
            _disposed = true;
        }

        /// <summary>
        /// Процедура освобождения
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // The finalizer is suppressed because the subscriptions are already released.
            GC.SuppressFinalize(this);
        }

		/// <summary>
		/// Финализация объекта
		/// </summary>
        ~Plugin()
        {
            // The finalizer path releases no subscriptions; it only sets the disposed flag.
            Dispose(false);
        }
	}
}
