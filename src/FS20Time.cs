/*
 * Converts FS20 timer bytes to durations in seconds and formats them as text. Each byte is read as
 * an exponent in its high nibble and a multiplier in its low nibble. GetPossibleUnicTimes builds
 * every FS20Time from 0x00 to 0xCF, sorts them by duration and keeps one per distinct value, which
 * gives a list that can be indexed in ascending order. TimeToString turns TimeSeconds into an
 * hours/minutes/seconds label.
 */
using System;
using System.Windows;
using System.Collections.Generic;

namespace FS20_PCS_PCE_Demo
{
    public class FS20Time : DependencyObject
    {
        #region Properties
        public static readonly DependencyProperty TimeByteProperty = DependencyProperty.Register("TimeByte", typeof(byte), typeof(FS20Time), new UIPropertyMetadata((byte)0));
        public static readonly DependencyProperty TimeSecondsProperty = DependencyProperty.Register("TimeSeconds", typeof(double), typeof(FS20Time), new UIPropertyMetadata(0.0));

        public byte TimeByte
        {
            get { return (byte)GetValue(TimeByteProperty); }
            set { SetValue(TimeByteProperty, value); }
        }

        public double TimeSeconds
        {
            get { return (double)GetValue(TimeSecondsProperty); }
            set { SetValue(TimeSecondsProperty, value); }
        }
        #endregion

        /// <summary>
        /// Seconds are 2^(high nibble) × (low nibble) × 0.25. For example 0x23 gives 2^2 × 3 × 0.25
        /// = 3 s, and 0xCF gives 4096 × 15 × 0.25 = 15360 s.
        /// </summary>
        public FS20Time(byte time)
        {
            this.TimeByte = time;
            int b = time;
            int sec = b % 16;
            b = (b - sec) / 16;
            this.TimeSeconds = Math.Pow(2.0, b) * sec * 0.25;
        }

        public static List<FS20Time> GetPossibleUnicTimes()
        {
            List<FS20Time> timeListAll = new List<FS20Time>();
            List<FS20Time> timeListUnic = new List<FS20Time>();

            for (int i = 0x00; i < 0xd0; i++)
                timeListAll.Add(new FS20Time((byte)i));
            
            // List.Sort is not stable. When several bytes give the same duration, such as 0x02 and
            // 0x11 (both 0.5 s), it is not fixed which of them survives the filter below.
            timeListAll.Sort(delegate(FS20Time t1, FS20Time t2)
                { return t1.TimeSeconds.CompareTo(t2.TimeSeconds); });

            for (int i = 0; i < timeListAll.Count; i++) 
            {
                // Every byte with a zero low nibble gives 0 s, so the result starts with exactly
                // one zero entry.
                if (i == 0 || timeListAll[i].TimeSeconds != timeListAll[i - 1].TimeSeconds)
                    timeListUnic.Add(timeListAll[i]);
            }

            return timeListUnic;
        }

        public string TimeToString()
        {
            string zeit = string.Empty;
            // The % on a double keeps fractions, so 90.5 s gives 30.5 s here and 1 minute below.
            double sec = TimeSeconds % 60;
            double min = (TimeSeconds - sec) / 60;
            min = min % 60;
            // Example: 3725 s gives 5 s, then 62 min → 2 min, then (3725 − 120 − 5) / 3600 = 1, so
            // the result is "1h 2m 5s".
            double std = (TimeSeconds - min * 60 - sec) / 3600;

            if (std != 0.0)
                zeit = std.ToString() + "h ";
            // Minutes are also printed as "0m" whenever hours are shown, so the label keeps its
            // h/m/s layout.
            if (min != 0.0 || std != 0.0)
                zeit += min.ToString() + "m ";
            zeit += sec.ToString() + "s";

            return zeit;
        }
    }
}
