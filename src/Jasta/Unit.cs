/*
 * Enumerations selecting speed, time and length units and a time display format, each with
 * explicit values numbered from zero.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace Jasta
{
    public enum UnitsSpeed
    {
        MeterPerSecond = 0,
        KilometerPerHour = 1,
        Knots = 2
    }

    public enum UnitsTime
    {
        Second = 0,
        Minute = 1,
        Hour = 2

    }

    public enum UnitsLength
    {
        Feet = 0,
        Meter = 1,
        Kilometer = 2,
        NauticalMile = 3
    }

    public enum TimeFormats
    {
        DateTime = 0,
        Time = 1,
        Timespan = 2
    }

}
