/*
 * Describes a read-only location fix, with position, altitude, accuracy, bearing, speed and time,
 * that is disposed after use.
 */
using System;

namespace GPSServices.GPS
{
    public interface IFWILocation : IDisposable
    {
        float Accuracy { get; }
        double Altitude { get;  }
        float Bearing { get; }
        double Longitude { get; }
        double Latitude { get; }
        float Speed { get; }
        long Time { get; }
    }
}
