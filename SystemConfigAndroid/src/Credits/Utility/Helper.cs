using RENRORIX;
using Microsoft.Xna.Framework;
using System;

namespace SystemConfig.Credits.Utility
{
    public static class Helper
    {
        /// <summary>
        /// Moves an object towards the target.
        /// </summary>
        /// <param name="movingObj">Pointer to the object that is to be moved</param>
        /// <param name="target">Target location</param>
        /// <param name="speed">Travel speed</param>
        /// <param name="elapsedTime">Game time</param>
        /// <returns>If it has reached its destination.</returns>
        public static bool MoveTowards(ScreenComponent movingObj, Vector2 target, float speed, GameTime elapsedTime)
        {
            bool reachedDestination = false;
            if (movingObj != null)
            {
                // If we are already at the target
                if (movingObj.Position == target)
                {
                    reachedDestination = true;
                }
                else // Move us towards the target
                {
                    // --- FIND THE DIRECTION OF THE VECTOR BETWEEN OBJECT AND TARGET --- //
                    // We're going to be changing this vector a lot, so I'll just make a copy of it

                    Vector2 difference = target - movingObj.Position;
                    difference.Normalize();

                    //Calculate how much we have to move
                    float moveThisMuch = speed * ((float)elapsedTime.ElapsedGameTime.Milliseconds / 1000);

                    //But we need a directional vector so we can move the object towards the target
                    Vector2 moveThisVector = (difference * moveThisMuch);

                    //Calculate the new position, but do not apply it yet.
                    Vector2 newPosition = movingObj.Position + moveThisVector;

                    //How far are we now
                    Vector2 distFromTarget = (newPosition - target);
                    //Does the distance get smaller than how much it has moved this frame?
                    //If so, we have arrived and so we move it to the target position
                    //and tell the caller that the object has made it
                    if (distFromTarget.Length() < moveThisMuch)
                    {
                        movingObj.Position = target;
                        reachedDestination = true;
                    }
                    else // Not close enough to target position yet
                    {
                        movingObj.Position = newPosition;
                    }
                }
            }
            return reachedDestination;
        }
    }
}
