/*
 * Base for the data-service classes. Each instance holds the shared configuration instance and a
 * logger looked up by the name passed to the constructor, which subclasses reach through the
 * protected field or GetLogger.
 */
using LorsaLin.AppAssistShared;

namespace LorsaLin.AppAssist
{
    public abstract class BaseDSL
    {
        protected readonly Helper_ILogger logger;
        protected readonly ConfigurationDSL configurationDSL;
        public BaseDSL(string loggerName)
        {
            configurationDSL = ConfigurationDSL.Instance;

            logger = Helper_LoggerFacade.GetLogger(loggerName);
        }

        internal Helper_ILogger GetLogger()
        {
            return logger;
        }
    }
}
