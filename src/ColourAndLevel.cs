/*
 * Holds one light setting: three colour levels, a brightness level and a percent adjustment, with
 * a comma-separated string form for storage. Each setter stores the value and then notifies, so
 * subscribers see the new value. ToString and FromString carry only the four levels. FromString
 * takes the adjustment as a separate argument, so the same preset string can be loaded under
 * different adjustments. AdjustedBrightnessLevel derives the brightness actually used from the
 * level and the adjustment.
 */
using System.ComponentModel;

namespace Lightbox
{
    /// <summary>
    /// The colour and brightness that the light shows. Every setter raises PropertyChanged, which
    /// is where LevelsModel saves the profile and repaints the light.
    /// </summary>
    public class ColourAndLevel : INotifyPropertyChanged
    {
        private int _redLevel;
        public int RedLevel
        {
            get => _redLevel;
            set
            {
                _redLevel = value;
                NotifyPropertyChanged("RedLevel");
            }
        }

        private int _greenLevel;
        public int GreenLevel
        {
            get => _greenLevel;
            set
            {
                _greenLevel = value;
                NotifyPropertyChanged("GreenLevel");
            }
        }

        private int _blueLevel;
        public int BlueLevel
        {
            get => _blueLevel;
            set
            {
                _blueLevel = value;
                NotifyPropertyChanged("BlueLevel");
            }
        }

        private int _brightnessLevel;
        public int BrightnessLevel
        {
            get => _brightnessLevel;
            set
            {
                _brightnessLevel = value;
                NotifyPropertyChanged("BrightnessLevel");
            }
        }

        // The profile's adjustment in percent, kept per profile and so not part of ToString.
        private int _adjustmentLevel;
        public int AdjustmentLevel
        {
            get => _adjustmentLevel;
            set
            {
                _adjustmentLevel = value;
                NotifyPropertyChanged("AdjustmentLevel");
            }
        }

        /// <summary>
        /// Multiplies before dividing, so the integer division truncates only once: brightness 63
        /// at adjustment 80 gives 5040 / 100 = 50, while dividing first would give 63 * (80 / 100)
        /// = 0. An adjustment of 100 returns the level unchanged.
        /// </summary>
        public int AdjustedBrightnessLevel => BrightnessLevel * AdjustmentLevel / 100;

        /// <summary>
        /// Assigns through the setters, so the target raises five events in this order. None of the
        /// setters compares values, so each event fires even when the value is unchanged.
        /// </summary>
        public void SetFrom(ColourAndLevel other)
        {
            RedLevel = other.RedLevel;
            GreenLevel = other.GreenLevel;
            BlueLevel = other.BlueLevel;
            BrightnessLevel = other.BrightnessLevel;
            AdjustmentLevel = other.AdjustmentLevel;
        }

        // Presets and filter settings are stored and matched by this string, so it holds no '='.
        public override string ToString()
        {
            return $"{RedLevel},{GreenLevel},{BlueLevel},{BrightnessLevel}";
        }

        /// <summary>
        /// Expects at least four comma-separated integers, and any extra fields are ignored. Fewer
        /// fields throw IndexOutOfRangeException, and a non-numeric field throws FormatException.
        /// The initializer runs before any handler can be attached, so building the object raises
        /// no events.
        /// </summary>
        public static ColourAndLevel FromString(string value, int adjustmentLevel)
        {
            var levels = value.Split(',');
            return new ColourAndLevel
            {
                RedLevel = int.Parse(levels[0]),
                GreenLevel = int.Parse(levels[1]),
                BlueLevel = int.Parse(levels[2]),
                BrightnessLevel = int.Parse(levels[3]),
                AdjustmentLevel = adjustmentLevel
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
    }
}
