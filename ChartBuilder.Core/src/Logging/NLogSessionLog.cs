/*
 * Reads the in-memory session log that NLogManager set up, and saves it to or loads it from a
 * fixed file through the file manager.
 */
using ChartBuilder.Core.Interfaces;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.Linq;
using LogManager = NLog.LogManager;

namespace ChartBuilder.Core.Logging
{
    public class NLogSessionLog : ISessionLog
    {
        const string SESSION_LOG_FILE_NAME = "SessionLog.log";
        private readonly IFileManager _fileManager;

        public NLogSessionLog(IFileManager fileManager)
        {
            _fileManager = fileManager;
        }

        public IList<string> GetSessionLog()
        {
            IList<string> logs = null;
            var target = LogManager.Configuration.FindTargetByName<MemoryTarget>(NLogManager.MEMORY_TARGET_NAME);

            // The result stays null when the configuration holds no memory target under that name.
            if (target != null)
            {
                logs = target.Logs;
            }

            return logs;
        }

        public string GetSessionLogAsString()
        {
            var logs = GetSessionLog();
            // Joins the entries with the platform newline, one entry per line, and relies on
            // GetSessionLog having found the memory target.
            var logLines = string.Join(Environment.NewLine, logs.ToArray());

            return logLines;
        }

        public void PersistSessionLog()
        {
            var logLines = GetSessionLogAsString();
            _fileManager.SaveFile(SESSION_LOG_FILE_NAME, logLines);
        }


        public string GetPersistedSessionLog()
        {
            return _fileManager.ReadFile(SESSION_LOG_FILE_NAME);
        }
    }
}
