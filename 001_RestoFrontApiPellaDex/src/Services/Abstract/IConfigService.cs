using System.Collections.Generic;
using Resto.Front.Api.PellaDex.Configuration;

namespace Resto.Front.Api.PellaDex.Services.Abstract
{
    /// <summary>
    /// Property setters change values only in memory. Save writes them to the file and Reset
    /// reloads from it. The client service reads ServiceUrl and AuthToken on every request, so
    /// edits apply to the next call.
    /// </summary>
    public interface IConfigService
    {
        /// <summary>
        /// Путь до конфигурационного файла с параметрами сервиса.
        /// </summary>
        string ConfigFilePath { get; }
        /// <summary>
        /// Url сервиса
        /// </summary>
        string ServiceUrl { get; set; }
        string IikoAuthPin { get; set; }
        /// <summary>
        /// Токен авторизации
        /// </summary>
        string AuthToken { get; set; }
        /// <summary>
        /// Привязки скидок сервиса и iiko
        /// </summary>
        List<DiscountBinding> DiscountBindings { get; set; }

        /// <summary>
        /// Сохранение конфигурации
        /// </summary>
        /// <returns><c>true</c>, if save was successful, <c>false</c> otherwise.</returns>
        bool Save();

        /// <summary>
        /// Сбросить конфиг на дефолтный
        /// </summary>
        void Reset();
    }
}
