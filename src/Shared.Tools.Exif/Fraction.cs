using System;

namespace Shared.Tools.Exif
{
    /// <summary>
    /// A rational value of an EXIF tag, such as an exposure time or a focal length.
    /// </summary>
    public class Fraction
    {
        private readonly long numerator;
        private readonly long denominator;

        public Fraction(int value) : this(value, 1)
        {
        }

        public Fraction(uint numerator, uint denominator)
        {
            this.numerator = numerator;
            this.denominator = denominator;
        }

        public Fraction(int numerator, int denominator)
        {
            this.numerator = numerator;
            this.denominator = denominator;
        }

        /// <summary>
        /// The reduced fraction, such as "1/250", or the whole number when the denominator is 1.
        /// </summary>
        public override string ToString()
        {
            long num = numerator;
            long den = denominator;
            if (den < 0)
            {
                num = -num;
                den = -den;
            }
            long gcd = Gcd(Math.Abs(num), den);
            if (gcd > 1)
            {
                num /= gcd;
                den /= gcd;
            }
            return den == 1 ? num.ToString() : num.ToString() + "/" + den.ToString();
        }

        private static long Gcd(long a, long b)
        {
            while (b != 0)
            {
                long t = a % b;
                a = b;
                b = t;
            }
            return a;
        }
    }
}
