using n2s.LogBase;

namespace n2s
{
    //
    //================================================================================================
    /// <summary>
    /// The Viewsonic command object that N2SConfiguration creates with its logger and hands out
    /// through its ViewsonicCMDs property.
    /// </summary>
    public class N2SViewsonicCMDs
    {
        private Logger      logger;

        //
        //============================================================================================
        public N2SViewsonicCMDs(Logger extlogger) {
            logger = extlogger;
        }
    }
} // namespace n2s
