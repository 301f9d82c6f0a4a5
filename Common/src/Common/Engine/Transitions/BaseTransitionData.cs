/*
 * Holds a transition's start time, duration and easing, all fixed in the constructor. Without a
 * GameTime, Valid is false and the other values keep their defaults.
 */
using System;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;

namespace Common.Engine.Transitions
{
    public abstract class BaseTransitionData
    {
        public long DurationTicks {get; private set;}
        public long StartTime {get; private set;}	
		public AnimationTypes AnimationType { get; private set; }
		
        public bool Valid {get; private set;}

        public BaseTransitionData(GameTime currentTime, int durationMS, AnimationTypes easing) 
        {
            if(currentTime != null) 
            {
                Valid = true;
                if(durationMS < 0) 
                {
                    durationMS = 0;
                }
                // TimeSpan has 10,000 ticks per millisecond, so 250 ms becomes 2,500,000 ticks.
                DurationTicks = durationMS * TimeSpan.TicksPerMillisecond;
                this.AnimationType = easing;
                StartTime = currentTime.TotalGameTime.Ticks;
            }
            else 
            {
                Valid = false;
            }
        }
    }
}
