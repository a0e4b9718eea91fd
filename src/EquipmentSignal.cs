/*
 * Abstract base for one controller I/O signal in the spot equipment view. It fixes the signal's
 * caption, direction text, names and gun number at construction and caches the last read value,
 * group value, quality and an updated flag. Subclasses resolve the real signal, fill the cache by
 * polling or change events, and write back.
 */
using System;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.ConfigurationDomain;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows;

namespace DRAVEVIO.Robotics.Processes.Spot
{
  public abstract class EquipmentSignal: IDisposable
  {
    protected IOSystem _ioSystem = null;

    private readonly string _caption;
    private readonly string _signalType;
    protected readonly string _defaultName;
    protected readonly string _physicalName;
    protected float _currentValue;
    /// <summary>
    /// _currentGroupValue and _maxValue are never set here; only subclasses can fill them.
    /// </summary>
    protected UInt32 _currentGroupValue;
    private readonly int _gunNo;
    protected SignalQuality _quality;
    protected UInt32 _maxValue;

    protected bool _updated;
    
    protected bool _disposed = false;

    protected EquipmentSignal(string caption, string signalType, string defaultName, string physicalName, int number, IOSystem io)
    {
      try
      {
        _ioSystem = io;
        _caption = caption;
        _signalType = signalType;
        _defaultName = defaultName;
        // A null or empty physical name falls back to the default name; Equipment always passes an
        // empty one, so both names match.
        if (String.IsNullOrEmpty(physicalName))
        {
          _physicalName = _defaultName;
        }
        else
        {
          _physicalName = physicalName;
        }
        _gunNo = number;
        // Quality stays Unknown until a subclass reads the signal or receives a change event.
        _quality = SignalQuality.Unknown;
      }
      catch (System.Exception)
      {
        throw;
      }
    }

    public IOSystem IOSys
    {
      get
      {
        return _ioSystem;
      }
    }

    public bool Updated
    {
      get
      {
        return _updated;
      }
    }
    public SignalQuality SignalQuality
    {
      get
      {
        return _quality;
      }
    }
    public string Caption
    {
      get
      {
        return _caption;
      }
    }
    public string SignalType
    {
      get
      {
        return _signalType;
      }
    }
    public string DefaultName
    {
      get
      {
        return _defaultName;
      }
    }
    public string RealName
    {
      get
      {
        return _physicalName;
      }
    }
    public float Value
    {
      get
      {
        return _currentValue;
      }
    }
    public UInt32 GValue
    {
      get
      {
        return _currentGroupValue;
      }
    }
    public int GunNumber
    {
      get
      {
        return _gunNo;
      }
    }
    public UInt32 MaxValue
    {
      get
      {
        return _maxValue;
      }
    }

    public abstract void InitValue();
    public abstract void UpdateValue();
    public abstract void WriteToController(float newValue);
    public abstract void WriteGroupToController(UInt32 newValue);
    public abstract void Subscribe();
    public abstract void Unsubscribe();
    public abstract void Dispose(bool disposing);

    // Implement IDisposable.
    public void Dispose()
    {
      // Subclasses decide what Dispose(bool) releases; the base adds nothing of its own.
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
