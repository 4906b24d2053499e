/*
 * Base class that stores the logger its derived data-service classes receive in their constructor
 * and write to.
 */
using LorsaLin.AppAssistShared;

namespace LorsaLin.AppAssistServiceConsole
{
    internal class BaseDSL
    {
        protected readonly Helper_ILogger helper_Logger;
        internal BaseDSL(Helper_ILogger helper_Logger)
        {
            this.helper_Logger = helper_Logger;
        }
    }
}
