/*
 * Describes a region's border: a color, a non-negative thickness and four corner radii in pixels.
 * It also has helpers that set or classify the corners as rectangular (all zero), elliptical (any
 * corner at EllipticalCornerRadiusValue) or rounded.
 * FormatTemplateRegion.SetUniformBorderCornerRadius creates a border on demand and calls
 * SetUniformCornerRadius, and FormatTemplateRegion.Matches compares borders with Equals. Unlike
 * the region's properties, these setters write their fields directly and do not go through
 * ProcessChange.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ContentManager.DataModel {
  [Serializable]
  public class FormatTemplateRegionBorder : BaseLevel {
    /// <summary>
    /// The color defaults to white and every other member starts at zero, so a new border is
    /// rectangular and zero thick.
    /// </summary>
    private Color _color = Color.White;

    private int _thickness;

    // in pixels
    private double _cornerRadiusTopLeft;
    private double _cornerRadiusTopRight;
    private double _cornerRadiusBottomLeft;
    private double _cornerRadiusBottomRight;

    /// <summary>
    /// To make the corners display as an ellipse with a major axis
    /// </summary>
    public const double EllipticalCornerRadiusValue = double.MaxValue;

    public FormatTemplateRegionBorder() { }

    #region Properties

    /// <summary>
    /// XmlIgnore keeps Name out of the XML; the override only forwards to the base.
    /// </summary>
    [XmlIgnore]
    public override String Name {
      get => base.Name;
      set => base.Name = value;
    }

    /// <summary>
    /// Database-level primary key ID. For internal (but public) use only.
    /// </summary>
    [XmlIgnore]
    public virtual String Id {
      // Reads and writes _id, which is declared at the end of the class; like Name, it is left out
      // of the XML.
      get => _id;
      set => _id = value;
    }

    /// <summary>
    /// Color itself is not serialized; ColorHtml carries it as text through Forms.ColorToText and
    /// Forms.ColorFromText.
    /// </summary>
    [XmlIgnore]
    public virtual Color Color {
      get => _color;
      set => _color = value;
    }

    [ExternalProperty("property_color")]
    public virtual string ColorHtml {
      get => Forms.ColorToText(Color);
      set => Color = Forms.ColorFromText(value);
    }


    [ExternalProperty("property_thickness")]
    public virtual int Thickness {
      get => _thickness;
      // A negative value is dropped and the previous thickness stays: setting 3 and then -1 leaves
      // 3.
      set {
        if (value >= 0)
          _thickness = value;
      }
    }

    /// <summary>
    /// The radius setters do no range check, so any double is accepted, including the elliptical
    /// marker value.
    /// </summary>
    [ExternalProperty("property_cornerRadiusTopLeft")]
    public virtual double CornerRadiusTopLeft {
      get => _cornerRadiusTopLeft;
      set => _cornerRadiusTopLeft = value;
    }

    [ExternalProperty("property_cornerRadiusTopRight")]
    public virtual double CornerRadiusTopRight {
      get => _cornerRadiusTopRight;
      set => _cornerRadiusTopRight = value;
    }

    [ExternalProperty("property_cornerRadiusBottomLeft")]
    public virtual double CornerRadiusBottomLeft {
      get => _cornerRadiusBottomLeft;
      set => _cornerRadiusBottomLeft = value;
    }

    [ExternalProperty("property_cornerRadiusBottomRight")]
    public virtual double CornerRadiusBottomRight {
      get => _cornerRadiusBottomRight;
      set => _cornerRadiusBottomRight = value;
    }

    #endregion

    #region Utility operations

    public virtual void SetUniformCornerRadius(double value)
    {
      // One chained assignment writes all four corners. SetElliptical, SetRectangular and
      // FormatTemplateRegion.SetUniformBorderCornerRadius all use it.
      this._cornerRadiusTopLeft = this._cornerRadiusTopRight = this._cornerRadiusBottomLeft = this._cornerRadiusBottomRight = value;
    }

    public virtual bool IsUniformCornerRadius()
    {
      return 
        this._cornerRadiusTopLeft == this._cornerRadiusTopRight &&
        this._cornerRadiusTopLeft == this._cornerRadiusBottomLeft &&
        this._cornerRadiusTopLeft == this._cornerRadiusBottomRight;
    }

    public virtual bool IsElliptical()
    {
      // True when any single corner holds the marker, so a border with one elliptical corner and
      // three rounded ones counts as elliptical.
      return
        this._cornerRadiusTopLeft == EllipticalCornerRadiusValue ||
        this._cornerRadiusTopRight == EllipticalCornerRadiusValue ||
        this._cornerRadiusBottomLeft == EllipticalCornerRadiusValue ||
        this._cornerRadiusBottomRight == EllipticalCornerRadiusValue;
    }

    public virtual void SetElliptical()
    {
      SetUniformCornerRadius(EllipticalCornerRadiusValue);
    }

    public virtual bool IsRectangular()
    {
      // This is an exact comparison with 0, so a radius of 0.001 already makes the border
      // non-rectangular.
      return 
        this._cornerRadiusTopLeft == 0 &&
        this._cornerRadiusTopRight == 0 &&
        this._cornerRadiusBottomLeft == 0 &&
        this._cornerRadiusBottomRight == 0;
    }

    public virtual void SetRectangular()
    {
      SetUniformCornerRadius(0);
    }

    #endregion

    #region Assign/clone operations

    public override void Assign(Object source)
    {
      if (this != source) {
        // The base copies its part first. The values are then copied through the property setters,
        // so the Thickness guard still applies, and the cast throws InvalidCastException if source
        // is not a border.
        base.Assign(source);

        FormatTemplateRegionBorder fr = (FormatTemplateRegionBorder)source;
        Color = fr.Color;
        Thickness = fr.Thickness;
        CornerRadiusTopLeft = fr.CornerRadiusTopLeft;
        CornerRadiusTopRight = fr.CornerRadiusTopRight;
        CornerRadiusBottomLeft = fr.CornerRadiusBottomLeft;
        CornerRadiusBottomRight = fr.CornerRadiusBottomRight;
      }
    }

    #endregion

    #region Equals and GetHashCode

    public override bool Equals(Object obj)
    {
      // The exact runtime types must match, so a derived instance never equals a base one. Name
      // and Id take no part in the comparison.
      if (obj == null || this.GetType() != obj.GetType()) {
        return false;
      }

      FormatTemplateRegionBorder item = (FormatTemplateRegionBorder)obj;

      return
        Color == item.Color &&
        Thickness == item.Thickness &&
        CornerRadiusTopLeft == item.CornerRadiusTopLeft &&
        CornerRadiusTopRight == item.CornerRadiusTopRight &&
        CornerRadiusBottomLeft == item.CornerRadiusBottomLeft &&
        CornerRadiusBottomRight == item.CornerRadiusBottomRight;
    }

    public override int GetHashCode()
    {
      // The member hashes are combined with bitwise OR. The same members feed both Equals and this
      // hash, so equal borders always hash alike.
      return
        Color.GetHashCode() |
        Thickness.GetHashCode() |
        CornerRadiusTopLeft.GetHashCode() |
        CornerRadiusTopRight.GetHashCode() |
        CornerRadiusBottomLeft.GetHashCode() |
        CornerRadiusBottomRight.GetHashCode();
    }

    #endregion

    #region ToString

    /// <summary>
    /// Gets a user-presentable representation of this instance.
    /// </summary>
    /// <returns>The user-presentable representation</returns>
    public override string ToString()
    {
      // The checks run in this order: rectangle, then elliptical, then rounded. Radii 5,5,5,5 with
      // thickness 2 end in ", 2 px thick, rounded 5 px", while 5,0,5,0 gives "rounded (5,0,5,0)
      // px".
      string rval = Color.ToString() + ", " + Thickness + " px thick, ";
      if (IsRectangular()) {
        rval += "rectangle";
      } else if (IsElliptical()) {
        rval += "circle";
      } else {
        rval += "rounded ";
        if (IsUniformCornerRadius()) {
          rval += _cornerRadiusTopLeft.ToString();
        } else {
          rval += String.Format("({0},{1},{2},{3})", _cornerRadiusTopLeft, _cornerRadiusTopRight, _cornerRadiusBottomLeft, _cornerRadiusBottomRight);
        }
        rval += " px";
      }
      return rval;
    }

    #endregion

    #region Id field

    /// <summary>
    /// Database-level primary key ID. For internal (but public) use only.
    /// </summary>
    private String _id;

    #endregion
  }
}
