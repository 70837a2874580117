// Stands in for XNA 3.1: Microsoft.Xna.Framework.GameTime (real-time and game-time values of one frame).
using System;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        private readonly TimeSpan totalRealTime;
        private readonly TimeSpan elapsedRealTime;
        private readonly TimeSpan totalGameTime;
        private readonly TimeSpan elapsedGameTime;
        private readonly bool isRunningSlowly;

        /// <summary>
        /// All values zero.
        /// </summary>
        public GameTime()
        {
        }

        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
            : this(totalRealTime, elapsedRealTime, totalGameTime, elapsedGameTime, false)
        {
        }

        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime, bool isRunningSlowly)
        {
            this.totalRealTime = totalRealTime;
            this.elapsedRealTime = elapsedRealTime;
            this.totalGameTime = totalGameTime;
            this.elapsedGameTime = elapsedGameTime;
            this.isRunningSlowly = isRunningSlowly;
        }

        public TimeSpan TotalRealTime
        {
            get { return totalRealTime; }
        }

        public TimeSpan ElapsedRealTime
        {
            get { return elapsedRealTime; }
        }

        public TimeSpan TotalGameTime
        {
            get { return totalGameTime; }
        }

        public TimeSpan ElapsedGameTime
        {
            get { return elapsedGameTime; }
        }

        public bool IsRunningSlowly
        {
            get { return isRunningSlowly; }
        }
    }
}
