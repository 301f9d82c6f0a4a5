/*
 * Turns a drag gesture into a scroll velocity that coasts to a stop. OnDrag stores each drag
 * sample in a five-slot ring buffer and stops any coasting. OnDragComplete averages the buffer
 * into a release velocity on one axis and empties the buffer. OnUpdate, called once per frame,
 * slows that velocity by friction and returns it until it drops below one unit. Clear resets both
 * the velocity and the samples.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace RENRORIX.ContentItem
{
	public class PreviewContinuousMovement
	{
		private const int MaxSamples = 5;
		/// <summary>
		/// Ring buffer of the latest drag samples; slots not written since the last clear hold zero
		/// deltas.
		/// </summary>
		private readonly GestureSample[] _GestureSamples = new GestureSample[MaxSamples];
		/// <summary>
		/// Next slot to overwrite, cycling 0..4; clearing the array does not reset it.
		/// </summary>
		private int _GestureSampleIndex;
		private Vector2 _ContinuousScrollDragReleaseVelocity;
		[System.Xml.Serialization.XmlIgnore]
		public bool HorizontalMovement { get; protected set; } = true;

		public void SetHorizontal()
		{
			HorizontalMovement = true;
		}

		public void SetVertical()
		{
			HorizontalMovement = false;
		}

		protected void ClearGestureSampleArray()
		{
			Array.Clear(_GestureSamples, 0, _GestureSamples.Length);
		}

		protected void RecordGestureSample(GestureSample g)
		{
			_GestureSamples[_GestureSampleIndex] = g;
			_GestureSampleIndex = (_GestureSampleIndex + 1) % MaxSamples;
		}

		protected Vector2 GetAverageSampleDelta()
		{
			var averageSampleDelta = new Vector2();
			for (var index = 0; index < MaxSamples; index++)
			{
				averageSampleDelta += _GestureSamples[index].Delta;
			}
			// Always divides by five, not by the number of drags recorded, so two drags of (10,0)
			// give (4,0).
			averageSampleDelta /= MaxSamples;

			// Keeps only the configured axis, so a diagonal fling scrolls in one direction.
			if (HorizontalMovement)
				averageSampleDelta.Y = 0;
			else
				averageSampleDelta.X = 0;

			return averageSampleDelta;
		}

		public void OnDrag(GestureSample g)
		{
			// A new drag stops any coasting left over from an earlier release.
			_ContinuousScrollDragReleaseVelocity = Vector2.Zero;
			RecordGestureSample(g);
		}

		public void OnDragComplete()
		{
			_ContinuousScrollDragReleaseVelocity = GetAverageSampleDelta();
			ClearGestureSampleArray();
		}

		public Vector2 OnUpdate()
		{
			if (_ContinuousScrollDragReleaseVelocity != Vector2.Zero)
			{
				_ContinuousScrollDragReleaseVelocity *= .93f; // friction
				// Snapping to zero below length 1 makes coasting end; for example, 1.05 times 0.93
				// gives about 0.98, which becomes zero.
				if (Vector2.Distance(Vector2.Zero, _ContinuousScrollDragReleaseVelocity) < 1.0f)
				{
					_ContinuousScrollDragReleaseVelocity = Vector2.Zero;
				}
			}
			return _ContinuousScrollDragReleaseVelocity;
		}

		public void Clear()
		{
			_ContinuousScrollDragReleaseVelocity = Vector2.Zero;
			ClearGestureSampleArray();
		}
	}
}
