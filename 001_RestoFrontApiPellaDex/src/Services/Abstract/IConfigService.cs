using System.Collections.Generic;
using Resto.Front.Api.PellaDex.Configuration;

namespace Resto.Front.Api.PellaDex.Services.Abstract
{
    /// <summary>
    /// Property setters change values only in memory. Save writes them to the file and Reset
    /// reloads from it.
    /// </summary>
    public interface IConfigService
    {
        string ConfigFilePath { get; }
        string ServiceUrl { get; set; }
        string IikoAuthPin { get; set; }
        string AuthToken { get; set; }
        List<DiscountBinding> DiscountBindings { get; set; }

        bool Save();

        void Reset();
    }
}
