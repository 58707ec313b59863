namespace UniDataIntegrationHub.NLog
{
    /// <summary>
    /// Writes through the NLog package; its targets come from NLog.config.
    /// </summary>
    public static class Log
    {
        private static readonly global::NLog.Logger logger = global::NLog.LogManager.GetLogger("UniDataIntegrationHub");

        public static void Debug(string message) => logger.Debug(message);

        public static void Info(string message) => logger.Info(message);

        public static void Warn(string message) => logger.Warn(message);
    }
}
