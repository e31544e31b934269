// Stand-in for the host program's units: quantities shown in a display unit and kept in SI.
using System;
using System.Globalization;

namespace ABB.Robotics.RobotStudio
{
    public enum BuiltinQuantity
    {
        None,
        Length,
        Angle,
        Custom
    }

    public class MeasuringUnit
    {
        public MeasuringUnit(string displayName, double siPerUnit)
        {
            DisplayName = displayName;
            SIPerUnit = siPerUnit;
        }

        public string DisplayName { get; }

        /// <summary>How many SI units one display unit is (0.001 for mm).</summary>
        public double SIPerUnit { get; }

        public double ConvertToSI(double value)
        {
            return value * SIPerUnit;
        }

        public string ConvertFromSIToDisplayString(double value)
        {
            return (value / SIPerUnit).ToString("0.00", CultureInfo.InvariantCulture);
        }

        public double ConvertToSIFromDisplayString(string text)
        {
            return ConvertToSI(double.Parse(text, CultureInfo.InvariantCulture));
        }
    }

    public class Quantity
    {
        public static Quantity Length { get; } = new Quantity(new MeasuringUnit("mm", 0.001));
        public static Quantity Angle { get; } = new Quantity(new MeasuringUnit("deg", System.Math.PI / 180));

        private MeasuringUnit _unit;

        private Quantity(MeasuringUnit unit)
        {
            _unit = unit;
        }

        public event EventHandler ActiveMeasuringUnitChanged;

        public MeasuringUnit ActiveMeasuringUnit
        {
            get { return _unit; }
            set
            {
                _unit = value;
                ActiveMeasuringUnitChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
