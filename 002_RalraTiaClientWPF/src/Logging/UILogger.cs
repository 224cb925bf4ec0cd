/*
 * An ILogger that turns each enabled log call into a LogItem and passes it to
 * Moderator.Current.OnLogUpdate, plus a builder extension that registers its provider.
 * EnabledLevel filters the levels, and BeginScope keeps no scope.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RalraTia.Logging;
using RalraTia.Model;
using RalraTia.Model.Entities.Application;
using System;
using System.Collections.Generic;

namespace RalraTia.Client.WPF.Logging
{
    public class UILogger : ILogger
    {
        string _categoryName;
        public UILogger(string categoryName)
        {
            _categoryName = categoryName;
        }
        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }
        /// <summary>
        /// If left unset, this is LogLevel.Trace, the lowest level, so every call passes IsEnabled.
        /// Setting it to Warning drops Information and Debug calls.
        /// </summary>
        public LogLevel EnabledLevel { get; set; }

        public bool IsEnabled(LogLevel logLevel)
        {
            return EnabledLevel <= logLevel;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter = null)
        {
            if (!IsEnabled(logLevel))
                return;

            LogItem message = new LogItem();
            message.LogID = Guid.NewGuid();
            message.Level = logLevel.ToString();
            message.Source = _categoryName;

            // With an exception, Message joins the message of that exception and each inner one,
            // one per line. ExceptionType and Stack come only from the outermost exception, and
            // the state text goes to Details.
            if (exception != null)
            {
                message.ExceptionType = exception.GetType().ToString();
                message.Stack = exception.StackTrace;
                while (exception != null)
                {
                    message.Message += exception.Message + Environment.NewLine;
                    exception = exception.InnerException;
                }
                message.Details = state.ToString();
            }
            else
            {
                // The message text comes from state.ToString(), not from the formatter argument.
                message.Message = state.ToString();
            }
            Moderator.Current.OnLogUpdate(this, message);

        }
    }

    public static class UILoggerExtensions
    {
        public static ILoggingBuilder AddUILogger(this ILoggingBuilder builder)
        {
            builder.Services.AddSingleton<ILoggerProvider, UILoggerProvider>();
            return builder;
        }
    }
}
