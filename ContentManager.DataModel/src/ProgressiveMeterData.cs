/*
 * Free-form text item showing a progressive meter level. Its Text is rebuilt as "{Meter Level N}"
 * whenever Level changes, and equality, hashing and Assign add Level to the base text data.
 */
using System;
using System.Xml.Serialization;


namespace ContentManager.DataModel
{
    public class ProgressiveMeterData : FreeFormTextData
    {

        private string _level = "0";

        public ProgressiveMeterData()
            : base()
        {
            // Default size 200 by 60; Text starts as "{Meter Level 0}".
            _width = 200;
            _height = 60;
            UpdateText();
        }

        private void UpdateText()
        {
            this.Text = "{Meter Level " + this.Level + "}";
        }

        [ExternalProperty("property_meterLevel")]
        public virtual string Level
        {
            get { return _level; }
            set 
            { 
                _level = value;
                UpdateText();
            }
        }

        public override bool Equals(object obj)
        {
            ProgressiveMeterData that = obj as ProgressiveMeterData;
            if (that == null)
                return false;
            return base.Equals(obj) && EqualsHelpers.ObjectEquals(Level, that.Level);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ EqualsHelpers.ObjectGetHashCode(Level);
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                ProgressiveMeterData d = (ProgressiveMeterData)source;
                // Goes through the Level setter, so Text is rebuilt from the copied level.
                this.Level = d.Level;
            }
        }
    }
}
