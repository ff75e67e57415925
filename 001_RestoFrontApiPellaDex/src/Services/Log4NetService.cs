/*
 * Implements ILogService by passing each call unchanged to a log4net logger. The logger is named
 * after the type given to the constructor. Which appenders and levels apply therefore depends on
 * the log4net configuration for that name. The Format methods use log4net's composite-format
 * placeholders such as {0}.
 */
using System;
using log4net;
using Resto.Front.Api.PellaDex.Services.Abstract;

namespace Resto.Front.Api.PellaDex.Services
{
    public class Log4NetService : ILogService
    {
        private readonly ILog _logger;

        public Log4NetService(Type type)
        {
            _logger = LogManager.GetLogger(type);
        }

        public void Info(string message)
        {
            _logger.Info(message);
        }

        public void InfoFormat(string message, params object[] args)
        {
            _logger.InfoFormat(message, args);
        }

        public void Warn(string message)
        {
            _logger.Warn(message);
        }

        public void WarnFormat(string message, params object[] args)
        {
            _logger.WarnFormat(message, args);
        }

        public void Error(string message, Exception e)
        {
            _logger.Error(message, e);
        }
        
        public void Error(string message)
        {
            _logger.Error(message);
        }

        public void ErrorFormat(string message, params object[] args)
        {
            _logger.ErrorFormat(message, args);
        }
    }
}
