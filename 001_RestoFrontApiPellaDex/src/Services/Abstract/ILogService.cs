using System;

namespace Resto.Front.Api.PellaDex.Services.Abstract
{
    /// <summary>
    /// Logging facade, so callers can log through log4net or through the plugin context log.
    /// The client service writes full request and response bodies through Info.
    /// </summary>
    public interface ILogService
    {
        void Info(string message);
        void InfoFormat(string message, params object[] args);
        void Warn(string message);
        void WarnFormat(string message, params object[] args);
        void Error(string message, Exception e);
        void Error(string message);
        void ErrorFormat(string message, params object[] args);
    }
}
