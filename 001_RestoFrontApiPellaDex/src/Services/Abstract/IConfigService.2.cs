using Resto.Front.Api.PellaDex.Configuration;
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.PellaDex.Services.Abstract
{
    /// <summary>
    /// Current plugin settings. The client service reads ServiceUrl and AuthToken on every request,
    /// so edits apply to the next call.
    /// </summary>
    public interface IConfigService
    {
        /// <summary>
        /// Путь до конфигурационного файла с параметрами сервиса.
        /// </summary>
        String ConfigFilePath { get; }

        /// <summary>
        /// Url сервиса
        /// </summary>
        string ServiceUrl { get; set; }

        /// <summary>
        /// Токен авторизации
        /// </summary>
        string AuthToken { get; set; }

        string IikoAuthPin { get; set; }

        /// <summary>
        /// Привязки скидок сервиса и iiko
        /// </summary>
        List<DiscountBinding> DiscountBindings { get; set; }

        /// <summary>
        /// Сохранение конфигурации
        /// </summary>
        /// <returns><c>true</c>, if save was successful, <c>false</c> otherwise.</returns>
        Boolean Save();

        /// <summary>
        /// Сбросить конфиг на дефолтный
        /// </summary>
        void Reset();
    }
}
