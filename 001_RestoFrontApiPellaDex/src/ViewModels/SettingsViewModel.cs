/*
 * Drives the plugin settings window. Its URL, token and PIN properties write straight into
 * IConfigService in memory. The constructor lists the active iiko discount types as choices and
 * creates a PellaDex client over the same config. It then calls RefreshBinding, which fetches the
 * promo list and builds one row per promo, matched to saved bindings by service key. OK rebuilds
 * the config's binding list from the rows, saves and closes. Cancel resets the config to discard
 * in-memory edits and closes. Both close the window even after an error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Resto.Front.Api.PellaDex.Configuration;
using Resto.Front.Api.PellaDex.Services;
using Resto.Front.Api.PellaDex.Services.Abstract;
using Resto.Front.Api.PellaDex.Services.Objects;
using Resto.Front.Api.PellaDex.ViewModels.Abstract;

namespace Resto.Front.Api.PellaDex.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        private readonly IConfigService _configService;
        private readonly Window _window;
        private readonly IOperationService _operationService;
        private readonly ILogService _logService;
        private ObservableCollection<DiscountBindingViewModel> _bindings;
        private List<Item> _discountTypes;
        private IClientService _clientService;

        /// <summary>
        /// Leaves every service and command null, so no command or config property is usable on
        /// such an instance.
        /// </summary>
        public SettingsViewModel(){}

        public SettingsViewModel(IConfigService configService, Window window, IOperationService operationService, ILogService logService)
        {
            _configService = configService;
            _window = window;
            _operationService = operationService;
            _logService = logService;
            
            CancelCommand = new DelegateCommand(CancelExecute);
            OkCommand = new DelegateCommand(SaveExecute);
            DeleteBindingCommand = new DelegateCommand(DeleteBindingExecute);

            // Both Id and Name take the discount type's name, so the iiko key stored in a binding
            // is that name.
            _discountTypes = PluginContext.Operations
                .GetDiscountTypes()
                .Where(x => x.IsActive)
                .Select(x => new Item { Id = x.Name, Name = x.Name})
                .ToList();
            // Uses a PluginLogService for the client rather than the log service passed in.
            _clientService = new PellaDexClientService(_configService, new PluginLogService());
            RefreshBinding();
        }

        private void DeleteBindingExecute(object param)
        {
            // Any parameter that is not a row is ignored.
            if (!(param is DiscountBindingViewModel model))
                return;
            
            // The saved binding with the same Id and the row both lose their iiko key in memory.
            // The row stays visible, and nothing is written until OK.
            var bindingConfig = _configService
                .DiscountBindings
                .FirstOrDefault(x => x.Id == model.Id);

            if (bindingConfig != null)
                bindingConfig.IikoDiscountKey = null;
            
            model.IikoKey = null;
        }

        private void CancelExecute()
        {
            try
            {
                // A Reset error is shown, but the window still closes.
                _configService.Reset();    
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            _window.Close();
        }
        
        private void SaveExecute()
        {
            try
            {
                // The list is cleared in place and rebuilt only from the rows. Bindings for promos
                // the service no longer returns are therefore dropped.
                _configService.DiscountBindings.Clear();

                foreach (var binding in Bindings)
                {
                    // A row without an iiko key, including one cleared by delete, is left out of
                    // the saved bindings.
                    if (string.IsNullOrEmpty(binding.IikoKey) || string.IsNullOrEmpty(binding.ServiceKey))
                        continue;
                    
                    _configService.DiscountBindings.Add(new DiscountBinding
                        {Id = binding.Id, IikoDiscountKey = binding.IikoKey, ServiceDiscountKey = binding.ServiceKey});
                }

               // A false result from Save only shows a message; the window closes either way.
               if (!_configService.Save())
                   MessageBox.Show("Не удалось сохранить настройки");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            
            _window.Close();
        }

        public ObservableCollection<DiscountBindingViewModel> Bindings
        {
            // Created on first access, so the collection is never null.
            get { return _bindings ?? (_bindings = new ObservableCollection<DiscountBindingViewModel>()); }
        }

        public ICommand CancelCommand { get; }

        public ICommand OkCommand { get; }
        
        public ICommand DeleteBindingCommand { get; }

        public string ServiceUrl
        {
            get { return _configService.ServiceUrl; }
            set
            {
                // Edits stay in memory until OK calls Save. Changing the URL or token does not
                // refetch the promos, because RefreshBinding runs only in the constructor.
                if (value != _configService.ServiceUrl)
                {
                    _configService.ServiceUrl = value;
                    RaisePropertyChanged();
                }
            }
        }
        
        public string AuthToken
        {
            get { return _configService.AuthToken; }
            set
            {
                if (value != _configService.AuthToken)
                {
                    _configService.AuthToken = value;
                    RaisePropertyChanged();
                }
            }
        }

        private void RefreshBinding()
        {
            try
            {
                Bindings.Clear();

                // Without both a URL and a token, no request is made and the table stays empty.
                if (string.IsNullOrEmpty(_configService.ServiceUrl) || string.IsNullOrEmpty(_configService.AuthToken))
                    return;

                // Blocks the calling thread until the promo list arrives. A failure surfaces as an
                // AggregateException, which the catch below logs.
                var promos = Task.Run(() => _clientService.GetPromoList()).Result;

                var bindings = _configService.DiscountBindings;

                foreach (var promo in promos)
                {
                    var model = new DiscountBindingViewModel(promo, _discountTypes);

                    // Matching uses the service key, and the first saved binding with that key
                    // wins.
                    var binding = bindings.FirstOrDefault(x => x.ServiceDiscountKey == promo.Key);

                    if (binding != null)
                    {
                        model.Id = binding.Id;
                        model.IikoKey = binding.IikoDiscountKey;
                    }
                    else
                    {
                        // A new row takes one more than the highest Id among the saved bindings
                        // and the rows added so far; for example, Ids 1 and 4 give 5.
                        model.Id = bindings.Select(x => x.Id).Concat(Bindings.Select(x => x.Id))
                            .DefaultIfEmpty(0).Max() + 1;
                    }

                    // Adding the row here lets the next new row's Id count it.
                    Bindings.Add(model);
                }
            }
            catch (Exception e)
            {
                // After an error, the rows added before it stay in the table.
                _logService.Error("Ошибка синхронизации скидок", e);
            }
        }

        public string IikoAuthPin
        {
            get { return _configService.IikoAuthPin; }
            set
            {
                if (value != _configService.IikoAuthPin)
                {
                    _configService.IikoAuthPin = value;
                    RaisePropertyChanged();
                }
            }
        }
    }
}
