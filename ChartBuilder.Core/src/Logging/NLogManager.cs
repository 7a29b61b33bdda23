/*
 * Sets up the global NLog configuration and hands out loggers named after their caller. The
 * constructor sends Warn and above to the console and to an errors memory target. It sends Trace
 * and above to a memory target that NLogSessionLog finds by name, and the two target name
 * constants tie the two classes together. GetLog wraps each logger with the crash reporting and
 * analytics services passed in.
 */
using ChartBuilder.Core.Interfaces;
using NLog;
using NLog.Config;
using NLog.Layouts;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using ChartBuilder.Core.Utility;
using ILogger = ChartBuilder.Core.Interfaces.ILogger;
using LogManager = NLog.LogManager;

namespace ChartBuilder.Core.Logging
{
    public class NLogManager : ILogManager
    {
        public const string MEMORY_TARGET_NAME = "memory";
        public const string ERRORS_TARGET_NAME = "errors";

        private readonly IAppCrashReporting _crashReporting;
        private readonly IAppAnalytics _appAnalytics;

        public NLogManager(IAppCrashReporting crashReporting, IAppAnalytics appAnalytics)
        {
            _crashReporting = crashReporting;
            _appAnalytics = appAnalytics;

            // The configuration is given to LogManager only after all targets and rules are added,
            // and this replaces whatever configuration NLog had before.
            var config = new LoggingConfiguration();

            // Targets where to log to: Console and memory
            var consoleTarget = new NLog.Targets.ConsoleTarget();
            config.AddTarget("console", consoleTarget);
            consoleTarget.Layout = new SimpleLayout("${longdate}|${level:uppercase=true}|${logger} [${threadid}] ${message}${onexception:${newline}${exception:format=toString,Data:maxInnerExceptionLevel=10}}");

            // Rules for mapping loggers to targets            
            var consoleRule = new LoggingRule("*", LogLevel.Warn, consoleTarget);
            config.LoggingRules.Add(consoleRule);

            var memoryTarget = new NLog.Targets.MemoryTarget();
            config.AddTarget(MEMORY_TARGET_NAME, memoryTarget);
            memoryTarget.Layout = new SimpleLayout("${longdate}|${level:uppercase=true}|${logger} [${threadid}] ${message}${onexception:${newline}${exception:format=toString,Data:maxInnerExceptionLevel=10}}");
            var memoryRule = new LoggingRule("*", LogLevel.Trace, memoryTarget);
            config.LoggingRules.Add(memoryRule);

            var errorsTarget = new NLog.Targets.MemoryTarget();
            config.AddTarget(ERRORS_TARGET_NAME, errorsTarget);
            // This layout leaves out the date and thread ID that the console and memory layouts
            // include, keeping level, logger, message and exception.
            errorsTarget.Layout = new SimpleLayout("${level:uppercase=true}|${logger} ${message}${onexception:${newline}${exception:format=toString,Data:maxInnerExceptionLevel=10}}");
            var errorsRule = new LoggingRule("*", LogLevel.Warn, errorsTarget);
            config.LoggingRules.Add(errorsRule);


            // Apply config           
            LogManager.Configuration = config;
        }

        public ILogger GetLog([CallerFilePath] string callerFilePath = "", [CallerMemberName] string memberName = "")
        {                    
            // Backslashes become the platform separator, so Windows-style caller paths still yield
            // a file name. For example, src\Domain\Account.cs with UpdateToken gives
            // Account.UpdateToken before MakeFixedLength is applied with 45.
            var logger = LogManager.GetLogger($"{Path.GetFileNameWithoutExtension(callerFilePath.Replace("\\", $"{Path.DirectorySeparatorChar}"))}.{memberName}".MakeFixedLength(45));

            return new NLogLogger(logger, _crashReporting, _appAnalytics);
        }
    }
}
