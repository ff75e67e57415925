/*
 * Implements ILogService by sending each call to the static PluginContext.Log. It holds no state,
 * so every instance writes to the same plugin log. It works only once the plugin context has a
 * log. SettingsViewModel gives one to the client service it creates.
 */
using System;
using Resto.Front.Api.PellaDex.Services.Abstract;

namespace Resto.Front.Api.PellaDex.Services
{
    public class PluginLogService : ILogService
    {
        public void Info(string message)
        {
            PluginContext.Log.Info(message);
        }

        public void InfoFormat(string message, params object[] args)
        {
            PluginContext.Log.InfoFormat(message, args);
        }

        public void Warn(string message)
        {
            PluginContext.Log.Warn(message);
        }

        public void WarnFormat(string message, params object[] args)
        {
            PluginContext.Log.WarnFormat(message, args);
        }

        public void Error(string message, Exception e)
        {
            PluginContext.Log.Error(message, e);
        }
        
        public void Error(string message)
        {
            PluginContext.Log.Error(message);
        }

        public void ErrorFormat(string message, params object[] args)
        {
            PluginContext.Log.ErrorFormat(message, args);
        }
    }
}
