/*
 * Maps each application-layer interface to its infrastructure or handler implementation in the
 * MvvmLight SimpleIoc default container, with a log line before and after. The view models take
 * these interfaces in their constructors, so this must run before any of them is resolved.
 * ViewModelLocator calls it right after registering the view models, which works because SimpleIoc
 * builds registered types only when they are first requested.
 */
using DorriRen.Application.Events.FilterLogs;
using DorriRen.Application.Events.PickLogFile;
using DorriRen.Application.Logging;
using DorriRen.Application.Services;
using DorriRen.Domain.Repositories;
using DorriRen.Infrastructure.Repositories;
using DorriRen.Infrastructure.Services;
using GalaSoft.MvvmLight.Ioc;

namespace DorriRen.UI.Registration
{
    public static class ServicesRegistration
    {
        private static readonly NLog.ILogger _logger = LoggerFactory.Logger;
        
        public static void RegisterServices()
        {
            _logger.Info("Registering services...");

            SimpleIoc.Default.Register<ILogsReader, LogsReader>();
            SimpleIoc.Default.Register<ILogsProcessor, LogsProcessor>();
            SimpleIoc.Default.Register<ITimezoneManager, TimezoneManager>();
            SimpleIoc.Default.Register<ILogsRepository, LogsRepository>();
            SimpleIoc.Default.Register<ITimezoneRepository, TimezoneRepository>();
            // Both event handlers are resolved as SimpleIoc defaults, which hand out one shared
            // instance per type, so the view models that publish and those that subscribe get the
            // same event object.
            SimpleIoc.Default.Register<IFilterLogsEvent, FilterLogsHandler>();
            SimpleIoc.Default.Register<IPickLogFileEvent, PickLogFileHandler>();

            _logger.Info("> Services registered successfully");
        }
    }
}
