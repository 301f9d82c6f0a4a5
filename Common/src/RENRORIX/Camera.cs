/*
 * Moves a camera from a start to an end position while its look-at target slides between two
 * points, over a set number of milliseconds of game time. InitBezier records the endpoints and the
 * start time and puts the camera at the start. UpdateBezier is then called each frame: it turns
 * elapsed time into a 0..1 fraction, eases it and writes Position and Target. Reset only restarts
 * the clock, so the path replays from its beginning on the next update.
 */
using Microsoft.Xna.Framework;
using System;

namespace RENRORIX
{
    public class Camera
    {
        protected Vector3 _BezStartPosition;
        protected Vector3 _BezMidPosition;
        protected Vector3 _BezEndPosition;
        protected Vector3 _BezStartTarget;
        protected Vector3 _BezEndTarget;
        /// <summary>
        /// Starts at 1 so that UpdateBezier returns at once until InitBezier has been called.
        /// </summary>
        protected float _BezTime = 1f;
        protected long _TimeDurationMS = 5000;

        protected double _StartTime;
        public Vector3 Position = Vector3.Zero;
        public Vector3 Target = Vector3.Zero;

        /// <summary>
        /// Sets up the actors and stage for our bezier path shots
        /// </summary>
        public void InitBezier(Vector3 startPosition, Vector3 startTarget, Vector3 endPosition, Vector3 endTarget, GameTime gameTime, long durationMS)
        {
            // UpdateBezier divides by this duration, so zero or negative values are raised to 1
            // ms.
            if (durationMS < 1)
                durationMS = 1;

            _BezStartPosition = startPosition;
            _BezEndPosition = endPosition;
            // With the control point halfway between the endpoints, the quadratic curve lies on
            // the straight segment from start to end.
            _BezMidPosition = (_BezStartPosition + _BezEndPosition) / 2f;

            Vector3 transVector = (endPosition - startPosition);
            Vector3 dirVector = (endTarget - startTarget);

            // For up vector, we take the cross product other vectors we have already calculated.
            Vector3 upVector = Vector3.Cross(Vector3.Cross(new Vector3(dirVector.X, 0, dirVector.Z), new Vector3(transVector.X, 0, transVector.Z)), transVector);
            if (upVector == Vector3.Zero)
                upVector = new Vector3(0, 1, 0);

            upVector.Normalize();

            _BezStartTarget = startTarget;
            _BezEndTarget = endTarget;

            Target = _BezStartTarget;
            Position = _BezStartPosition;
            _StartTime = gameTime.TotalGameTime.TotalMilliseconds;
            this._TimeDurationMS = durationMS;
            _BezTime = 0f;
        }

        public void Reset(GameTime gameTime)
        {
            this._StartTime = gameTime.TotalGameTime.TotalMilliseconds;
        }

        /// <summary>
        /// To be called every update frame.  Updates y ounr bezier fly-thru.
        /// </summary>
        public void UpdateBezier(GameTime gameTime)
        {
            // Fraction of the duration elapsed. For example, 2500 ms into a 5000 ms shot gives
            // 0.5. Past 1 the camera keeps its last values.
            _BezTime = (float)((gameTime.TotalGameTime.TotalMilliseconds - this._StartTime) / _TimeDurationMS);
            if (this._BezTime > 1f)
                return;
            // Eases the fraction so motion starts and ends slowly; 0.5 stays 0.5.
            float time = MathHelper.SmoothStep(0f, 1f, _BezTime);
            Position = Bezier(_BezStartPosition, _BezMidPosition, _BezEndPosition, time);

            Target = Vector3.Lerp(_BezStartTarget, _BezEndTarget, time);
        }

        /// <summary>
        /// Calculates the bezier position.
        /// </summary>
        private Vector3 Bezier(Vector3 startPoint, Vector3 midPoint, Vector3 endPoint, float time)
        {
            float timeInverse = 1f - time;
            float prctTimeSqrd = (float)Math.Pow(time, 2);
            float prctTimeInverseSqrd = (float)(Math.Pow(timeInverse, 2));
            // Quadratic Bezier weights (1-t)², 2t(1-t) and t². At t = 0.5 they are 0.25, 0.5 and
            // 0.25.
            return (startPoint * prctTimeInverseSqrd) + (2 * midPoint * time * timeInverse) + (endPoint * prctTimeSqrd);
        }
    }
}
