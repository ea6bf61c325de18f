using log4net.Core;
using log4net.Filter;

namespace PrisaZa.Log4NetExtenstions.Filter
{
    /// <summary>
    ///     Decision to continue throughput is made using both a Threshold (time delta between sent messages with exact
    ///     CheckSum) and a Lifetime (time delta between messages with EXACT CheckSum).
    ///     Main Intent: Throttle output so identical and noisy messages are kept at a minimum.
    /// </summary>
    /// <remarks>Default values:  lifeTime = 15; threshold = 5;</remarks>
    public class SimpleThrottleFilter : FilterSkeleton
    {
        int _lifeTime;
        int _threshold;

        #region Constructors
        public SimpleThrottleFilter()
        {
            // Threshold is set first because Lifetime is derived from it, giving 5 s and 15 s.
            Threshold = 5;
            Lifetime = Threshold*3;
        }
        #endregion

        readonly DecisionMaker _filterDecision = new DecisionMaker();

        public int Lifetime
        {
            get { return _lifeTime; }
            set
            {
                _lifeTime = value;
                // Forwarded to the decision maker, which applies it only to checksums not yet
                // seen.
                _filterDecision.Lifetime = _lifeTime;
            }
        }

        public int Threshold
        {
            get { return _threshold; }
            set
            {
                _threshold = value;
                _filterDecision.Threshold = _threshold;
            }
        }

        public override FilterDecision Decide(LoggingEvent loggingEvent)
        {
            // Never returns Neutral, so filters after this one in the chain are not consulted.
            return _filterDecision.Append(loggingEvent);
        }
    }
}
