/*
 * Represents one row of the discount-binding table. A service promo, with its name and key, is
 * paired with an iiko discount key chosen from Items. Id and IikoKey raise change notifications
 * only when the value actually changes. ServiceName and ServiceKey read through to the promo and
 * never notify. SettingsViewModel builds these rows from the promo list and turns them back into
 * DiscountBinding records on save.
 */
using System.Collections.Generic;
using Resto.Front.Api.PellaDex.Services.Objects;
using Resto.Front.Api.PellaDex.ViewModels.Abstract;

namespace Resto.Front.Api.PellaDex.ViewModels
{
    public class DiscountBindingViewModel : ViewModelBase
    {
        /// <summary>
        /// ServiceName and ServiceKey read from this item, so it must not be null.
        /// </summary>
        private readonly KeyItem _serviceItem;
        private string _iikoKey;
        private int _id;
        
        public DiscountBindingViewModel(KeyItem serviceItem, List<Item> items)
        {
            Items = items;
            _serviceItem = serviceItem;
        }

        public int Id
        {
            get => _id;
            set
            {
                // Comparing first stops the same value from raising a second notification.
                if (value != _id)
                {
                    _id = value;
                    RaisePropertyChanged();
                }
            }
        }
        
        public List<Item> Items { get; set; }

        public string ServiceName => _serviceItem.Name;

        public string ServiceKey => _serviceItem.Key;

        public string IikoKey
        {
            get => _iikoKey;
            set
            {
                // Set to null by the delete command. A null key makes the save step skip this row.
                if (value != _iikoKey)
                {
                    _iikoKey = value;
                    RaisePropertyChanged();
                }
            }
        }
    }
}
