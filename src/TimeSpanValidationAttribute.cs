/*
 * Checks that a string names a duration inside an inclusive millisecond range, and reports that
 * range and a default for display. Validate first reads the value as whole milliseconds and only
 * then falls back to TimeSpan parsing, so "1500" and "00:00:01.5" both give 1500 ms.
 */
using System;
using System.Collections.Generic;

namespace TorleLix.Common;

public class TimeSpanValidationAttribute(int minTimeSpanMs, int maxTimeSpanMs, int defaultMs) : BaseValidationAttribute
{
    private readonly int _defaultMs = defaultMs;
    private readonly int _maxTimeSpanMs = maxTimeSpanMs;
    private readonly int _minTimeSpanMs = minTimeSpanMs;

    public TimeSpanValidationAttribute(int minTimeSpanMs, int maxTimeSpanMs)
        : this(minTimeSpanMs, maxTimeSpanMs, 0) { }

    /// <summary>
    /// Only hours, minutes and seconds are shown, so a default of 90500 ms reads 00:01:30 and the
    /// half second is dropped.
    /// </summary>
    public override string DefaultValue => TimeSpan.FromMilliseconds(_defaultMs).ToString(@"hh\:mm\:ss");

    public override string ValidationName => "TimeSpan";

    public override Dictionary<string, object> ValidationRestrictions
        => new() { { MIN_VALUE, _minTimeSpanMs }, { MAX_VALUE, _maxTimeSpanMs } };

    public override bool Validate(string value)
    {
        if (!int.TryParse(value, out var milliseconds))
        {
            if (!TimeSpan.TryParse(value, out var timeSpan))
            {
                return false;
            }

            // The cast truncates fractional milliseconds before the range check.
            milliseconds = (int)timeSpan.TotalMilliseconds;
        }

        return milliseconds >= _minTimeSpanMs && milliseconds <= _maxTimeSpanMs;
    }
}
