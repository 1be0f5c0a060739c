using System;

namespace MineTro.Utils.Drawing
{
    /// <summary>
    /// A colour as hue, saturation, value and alpha (0..255), in the ranges its scaling mode names.
    /// </summary>
    public struct HsvaColor
    {
        private float _hue;
        private float _saturation;
        private float _value;
        private float _alpha;
        private HsvScalingMode _mode;

        public HsvaColor(float hue, float saturation, float value)
            : this(hue, saturation, value, 255) { }

        public HsvaColor(float hue, float saturation, float value, float alpha)
            : this(hue, saturation, value, alpha, HsvScalingMode.H360_S100_V100) { }

        public HsvaColor(float hue, float saturation, float value, float alpha, HsvScalingMode mode)
        {
            _hue = hue;
            _saturation = saturation;
            _value = value;
            _alpha = alpha;
            _mode = mode;
        }

        public float Hue { get { return _hue; } set { _hue = value; } }
        public float Saturation { get { return _saturation; } set { _saturation = value; } }
        public float Value { get { return _value; } set { _value = value; } }
        public float Alpha { get { return _alpha; } set { _alpha = value; } }

        public System.Drawing.Color ToColor()
        {
            return ColorspaceConvertor.HsvaToColor(_hue, _saturation, _value, _alpha, _mode);
        }

        public static implicit operator System.Drawing.Color(HsvaColor color)
        {
            return color.ToColor();
        }

        public static explicit operator HsvaColor(System.Drawing.Color color)
        {
            return ColorspaceConvertor.ColorToHsva(color);
        }

        public static bool operator ==(HsvaColor a, HsvaColor b)
        {
            return a._hue == b._hue && a._saturation == b._saturation && a._value == b._value
                && a._alpha == b._alpha && a._mode == b._mode;
        }

        public static bool operator !=(HsvaColor a, HsvaColor b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is HsvaColor && this == (HsvaColor)obj;
        }

        public override int GetHashCode()
        {
            return _hue.GetHashCode() ^ (_saturation.GetHashCode() << 8) ^ (_value.GetHashCode() << 16) ^ _alpha.GetHashCode();
        }
    }
}
