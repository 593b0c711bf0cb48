/*
 * Compresses a parameter's sample stream into at most 1024 chart points. Time is cut into segments
 * each 2 × span / 1024 long, and every segment contributes only its minimum and maximum samples,
 * in time order. A run of samples without values inserts a NaN point when the gap is longer than a
 * segment, which breaks the drawn line. Synchronize rebuilds the points from a data log, Add
 * appends live samples unless frozen, and Iterate returns the stored points plus the still-open
 * segment. X values are milliseconds after the base time.
 */
namespace Obtanix.ToolKit.Tool.Trending
{
using System;
using System.Collections.Generic;

using System.Drawing;

using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using static Obtanix.ToolKit.Tool.Trending.DataLogging.ParameterValueLog;

  class PlotCache
  {
    public PlotCache(DateTime baseTime, TimeSpan timeSpan)
    {
      _baseTime = baseTime;
      TimeSpan = timeSpan;
    }
    /// <summary>
    /// Copies only the segment size and base time. The copy starts with no points and not frozen.
    /// </summary>
    public PlotCache(PlotCache other)
    {
      _segmentSize = other._segmentSize;
      _baseTime = other._baseTime;
    }

    /// <summary>
    /// Both stay NaN until a valued sample is stored. They, like SampleCount, cover only flushed
    /// points, not the open segment.
    /// </summary>
    public double MaxValue { get { return _overallMax; } }
    public double MinValue { get { return _overallMin; } }
    public int SampleCount { get { return _plotData.Count; } }

    public void Freeze()
    {
      _frozen = true;
    }

    /// <summary>
    /// Live samples are dropped while frozen, so the points are rebuilt from the log.
    /// </summary>
    public void Unfreeze(DataLog dataLog, ToolParameterName toolParameterName, DateTime baseTime, TimeSpan timeSpan)
    {
      _frozen = false;
      Synchronize(dataLog, toolParameterName, baseTime, timeSpan);
    }

    public void Synchronize(DataLog dataLog, ToolParameterName toolParameterName, DateTime baseTime, TimeSpan timeSpan)
    {
      Clear();
      TimeSpan = timeSpan;
      _baseTime = baseTime;
      // The first segment is anchored at the base time.
      _segmentEnd = _baseTime + _segmentSize;
      dataLog.IterateSamples(toolParameterName, _baseTime, timeSpan, sample => AddCompressed(sample));
      // The last segment is flushed into the stored points and then reset, so Iterate does not
      // emit it a second time.
      ForMinMax(sample => AddPoint(sample));
      _segmentMax = ParameterValueSample.Invalid;
      _segmentMin = ParameterValueSample.Invalid;
    }

    /// <summary>
    /// Each segment can yield two points, so a full span fills about the 1024-point capacity.
    /// Example: a 10 minute span is 6,000,000,000 ticks, and × 2 / 1024 gives 11,718,750 ticks,
    /// about 1.17 s.
    /// </summary>
    TimeSpan TimeSpan { set { _segmentSize = TimeSpan.FromTicks(2 * value.Ticks / _plotData.Capacity); } }

    public void Clear()
    {
      _plotData.Clear();
      _breakTime = InvalidTime;
      _segmentEnd = InvalidTime;
      _segmentMax = ParameterValueSample.Invalid;
      _segmentMin = ParameterValueSample.Invalid;
      _overallMax = double.NaN;
      _overallMin = double.NaN;
    }

    public void Iterate(Action<PointF> action)
    {
      _plotData.ForEach(action);
      ForMinMax(sample => action.Invoke(ToPointF(sample)));
    }

    /// <summary>
    /// Ignored while frozen, or while the base time is still the default zero DateTime.
    /// </summary>
    public void Add(ParameterValueSample sample)
    {
      if (_frozen)
      {
        return;
      }
      if (_baseTime.Ticks == 0)
      {
        return;
      }

      AddCompressed(sample);
    }

    void AddCompressed(ParameterValueSample sample)
    {
      // Only the first sample without a value in a gap records the break time. Later ones return
      // early until a valued sample arrives.
      if (!sample.HasValue)
      {
        if (_breakTime != InvalidTime)
        {
          return;
        }
        _breakTime = sample.Time;
      }

      // A sample past the segment end, or the first sample, flushes the old segment's min/max and
      // opens a new segment at this sample's time. Segments therefore follow the data, not a fixed
      // grid.
      if (sample.Time >= _segmentEnd || _segmentEnd == InvalidTime)
      {
        ForMinMax(item => AddPoint(item));
        StartNewSegment(sample);
      }
      else
      {
        CalculateMinMax(sample);
      }

      // Example: with 1.17 s segments, a gap starting at 10 s that ends with a value at 12 s is
      // longer than one segment, so a NaN point at 10 s is stored. It comes after the flushed
      // segment and before the new one.
      if (sample.HasValue && _breakTime != InvalidTime)
      {
        if (sample.Time  - _breakTime > _segmentSize)
        {
          AddPoint(new ParameterValueSample(_breakTime, double.NaN));
        }
        _breakTime = InvalidTime;
      }
    }

    void StartNewSegment(ParameterValueSample sample)
    {
      _segmentEnd = sample.Time + _segmentSize;
      if (sample.HasValue)
      {
        _segmentMax = sample;
        _segmentMin = sample;
      }
      else
      {
        _segmentMin = ParameterValueSample.Invalid;
        _segmentMax = ParameterValueSample.Invalid;
      }
    }

    /// <summary>
    /// Missing values never become an extreme. An invalid min or max is replaced by the first
    /// valued sample.
    /// </summary>
    void CalculateMinMax(ParameterValueSample sample)
    {
      if (!sample.HasValue) return; 
      if (!_segmentMin.HasValue || sample.Value < _segmentMin.Value)
      {
        _segmentMin = sample;
      }
      if (!_segmentMax.HasValue || sample.Value > _segmentMax.Value)
      {
        _segmentMax = sample;
      }
    }

    /// <summary>
    /// Emits the two extremes in time order so the line never steps backwards. A single sample that
    /// is both min and max is emitted once.
    /// </summary>
    void ForMinMax(Action<ParameterValueSample> action)
    {
      if (_segmentMin.IsInvalid || _segmentMax.IsInvalid)
      {
        return;
      }
      if (_segmentMin.Equals(_segmentMax))
      {
        action.Invoke(_segmentMin);
      }
      else if (_segmentMin.Time < _segmentMax.Time)
      {
        action.Invoke(_segmentMin);
        action.Invoke(_segmentMax);
      }
      else
      {
        action.Invoke(_segmentMax);
        action.Invoke(_segmentMin);
      }
    }

    /// <summary>
    /// Once 1024 points are stored, the oldest is dropped. The list never grows past its initial
    /// capacity, which the segment-size formula depends on.
    /// </summary>
    void AddPoint(ParameterValueSample sample)
    {
      if (_plotData.Count >= _plotData.Capacity)
      {
        _plotData.RemoveAt(0);
      }
      _plotData.Add(ToPointF(sample));
      SetOverallMinMax(sample);
    }

    PointF ToPointF(ParameterValueSample sample)
    {
      return new PointF((float)(sample.Time - _baseTime).TotalMilliseconds, (float)sample.Value);
    }

    void SetOverallMinMax(ParameterValueSample sample)
    {
      if (!sample.HasValue)
      {
        return;
      }

      if (double.IsNaN(_overallMin) || sample.Value < _overallMin)
      {
        _overallMin = sample.Value;
      }

      if (double.IsNaN(_overallMax) || sample.Value > _overallMax)
      {
        _overallMax = sample.Value;
      }
    }

    readonly List<PointF> _plotData = new List<PointF>(1024);
    /// <summary>
    /// MaxValue marks "no break" and "no segment"; it also makes every sample time fall before the
    /// segment end.
    /// </summary>
    static readonly DateTime InvalidTime = DateTime.MaxValue;

    TimeSpan _segmentSize;

    DateTime _segmentEnd;
    DateTime _breakTime = InvalidTime;
    ParameterValueSample _segmentMax  = ParameterValueSample.Invalid;
    ParameterValueSample _segmentMin = ParameterValueSample.Invalid;
    double _overallMax = double.NaN;
    double _overallMin = double.NaN;

    /// <summary>
    /// Set by Freeze and cleared only by Unfreeze, which also resynchronises.
    /// </summary>
    bool _frozen;

    DateTime _baseTime;
  }
}
