/*
 * Holds a snapshot of a panel item's position, size, depth and angle, together with the limits and
 * flags that govern touch manipulation of a region. The constructor calls ResetDefaults, which
 * copies the item's current geometry into the Original values. ResetDefaults also puts the
 * rotation center, speed limits and Can flags back to fixed defaults. RegionPlayerImpl reads the
 * Original values to undo script changes and sets the Can flags from scripts. A reset leaves the
 * width and height limits, friction and restitution untouched.
 */
using ZalvaTro.Contracts.Players;
using RENRORIX.ContentItem;
using Microsoft.Xna.Framework;

namespace RENRORIX.Behaviors.Players
  {
  public class RegionPlayerPropertySet 
    {
    /// <summary>
    /// Written only by ResetDefaults, so the snapshot changes only on a reset.
    /// </summary>
    private double _OriginalLeft;
    public double OriginalLeft
      {
      get
        {
        return _OriginalLeft;
        }
      }
    private double _originalTop;
    public double OriginalTop
      {
      get
        {
        return _originalTop;
        }
      }
    private double _originalWidth;
    public double OriginalWidth
      {
      get
        {
        return _originalWidth;
        }
      }
    private double _originalHeight;
    public double OriginalHeight
      {
      get
        {
        return _originalHeight;
        }
      }
    private double _originalZIndex;
    public double OriginalZIndex
      {
      get
        {
        return _originalZIndex;
        }
      }
    private double _originalAngle;
    public double OriginalAngle
      {
      get
        {
        return _originalAngle;
        }
      }


    /// <summary>
    /// item must be non-null, since its members are read straight away.
    /// </summary>
    public RegionPlayerPropertySet(IPanelCollectionItem item)
      {
      ResetDefaults(item);
      }

    public void ResetDefaults(IPanelCollectionItem item)
      {
      var pos = item.Position;
      var center = item.Origin;
      _OriginalLeft = pos.X;
      _originalTop = pos.Y;
      _originalWidth = item.Width;
      _originalHeight = item.Height;
      _originalZIndex = item.Depth;
      // Converted with MathHelper.ToDegrees, so a rotation of π/2 is kept as 90.
      _originalAngle = MathHelper.ToDegrees(item.Rotation);
      // The rotation center takes the item's Origin as is, replacing the 0.5 field defaults.
      RotationCenterX = center.X;
      RotationCenterY = center.Y;
      // These replace the field initializers, so a new or reset set has a linear speed cap of 50
      // and an angular cap of 360, not the values declared below.
      MaxLinearSpeed = 50;
      MaxAngularSpeed = 360;
      // All four flags turn back on, undoing any SetCan script settings.
      CanSize = true;
      CanZoom = true;
      CanRotate = true;
      CanDrag = true;
      }

    /// <summary>
    /// Size limits keep their values across ResetDefaults, and nothing in this class clamps a width
    /// or height against them.
    /// </summary>
    private double _minWidth = 1;
    public double MinWidth
      {
      get
        {
        return _minWidth;
        }
      set
        {
        if (_minWidth != value)
          {
          _minWidth = value;
          }
        }
      }

    private double _maxWidth = double.MaxValue;
    public double MaxWidth
      {
      get
        {
        return _maxWidth;
        }
      set
        {
        if (_maxWidth != value)
          {
          _maxWidth = value;
          }
        }
      }
    private double _minHeight = 1;
    public double MinHeight
      {
      get
        {
        return _minHeight;
        }
      set
        {
        if (_minHeight != value)
          {
          _minHeight = value;
          }
        }
      }
    private double _maxHeight = double.MaxValue;
    public double MaxHeight
      {
      get
        {
        return _maxHeight;
        }
      set
        {
        if (_maxHeight != value)
          {
          _maxHeight = value;
          }
        }
      }

    /// <summary>
    /// Friction and restitution have getters only, so they keep these initial values for the life
    /// of the set.
    /// </summary>
    private double _linearFriction = 0.95;
    public double LinearFriction
      {
      get
        {
        return _linearFriction;
        }
      }

    private double _angularFriction = 0.95;
    public double AngularFriction
      {
      get
        {
        return _angularFriction;
        }
      }

    private double _linearRestitution = 1;
    public double LinearRestitution
      {
      get
        {
        return _linearRestitution;
        }
      }

    private double _angularRestitution = 1;
    public double AngularRestitution
      {
      get
        {
        return _angularRestitution;
        }
      }

    private double _rotationCenterX = 0.5;
    public double RotationCenterX
      {
      get
        {
        return _rotationCenterX;
        }
      set
        {
        if (_rotationCenterX != value)
          {
          _rotationCenterX = value;
          }
        }
      }

    private double _rotationCenterY = 0.5;
    public double RotationCenterY
      {
      get
        {
        return _rotationCenterY;
        }
      set
        {
        if (_rotationCenterY != value)
          {
          _rotationCenterY = value;
          }
        }
      }

    private double _maxLinearSpeed = double.PositiveInfinity;
    public double MaxLinearSpeed
      {
      get
        {
        return _maxLinearSpeed;
        }
      set
        {
        if (_maxLinearSpeed != value)
          {
          _maxLinearSpeed = value;
          }
        }
      }

    private double _maxAngularSpeed = double.MaxValue; 
    public double MaxAngularSpeed
      {
      get
        {
        return _maxAngularSpeed;
        }
      set
        {
        _maxAngularSpeed = value;
        }
      }

    private bool _canSize = true;
    public bool CanSize
      {
      get
        {
        return _canSize;
        }
      set
        {
        _canSize = value;
        }
      }

    private bool _canZoom = true;
    public bool CanZoom
      {
      get
        {
        return _canZoom;
        }
      set
        {
        _canZoom = value;
        }
      }

    private bool _canRotate = true;
    public bool CanRotate
      {
      get
        {
        return _canRotate;
        }
      set
        {
        _canRotate = value;
        }
      }

    private bool _canDrag = true;
    public bool CanDrag
      {
      get
        {
        return _canDrag;
        }
      set
        {
        _canDrag = value;
        }
      }

    /// <summary>
    /// True when zoom, size or rotate is allowed; drag alone does not count.
    /// </summary>
    public bool CanManipulateWithMultiTouch
      {
      get
        {
        return CanZoom || CanSize || CanRotate;
        }
      }
    /// <summary>
    /// Single-touch manipulation follows CanDrag only.
    /// </summary>
    public bool CanManipulateWithSingleTouch
      {
      get
        {
        return CanDrag;
        }
      }

    }
  }
