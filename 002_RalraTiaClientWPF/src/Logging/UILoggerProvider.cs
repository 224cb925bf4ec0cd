/*
 * Hands out one shared UILogger per category, stored under the lowercased name in a static
 * dictionary that all provider instances share. Categories that differ only in case share the
 * first logger created, with its casing. Dispose releases nothing, so loggers live for the whole
 * process.
 */
using log4net.Appender;
using Microsoft.Extensions.Logging;
using RalraTia.Client.WPF.Logging;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Model;
using RalraTia.Model.Entities.Application;
using System;
using System.Collections.Generic;

namespace RalraTia.Client.WPF.Logging
{    
    public class UILoggerProvider : ILoggerProvider
    {
        static Dictionary<string, UILogger> Instances = new Dictionary<string, UILogger>(); 
        public ILogger CreateLogger(string categoryName)
        {
            if (!Instances.ContainsKey(categoryName.ToLower()))
            {
                Instances[categoryName.ToLower()] = new UILogger(categoryName);
            }
            return Instances[categoryName.ToLower()];
        }

        public void Dispose()
        {
            
        }
    }
}
