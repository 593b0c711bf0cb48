using System;
using System.Linq;
using System.Runtime.Serialization;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// struct to keep track float coefficients from A2L parsing of adjustable values, rational conversions.
    /// </summary>
    [Serializable()]
    public struct Coefficients : ISerializable
    {
        #region "values"

        private float mA;
        private float mB;
        private float mC;
        private float mD;
        private float mE;
        private float mF;

        #endregion

        #region "properties"

        /// <summary>
        /// A in A2L -- x^2 coefficient.
        /// </summary>
        public float A
        {
            get
            {
                return this.mA;
            }
        }

        /// <summary>
        /// B in A2L -- x coefficient.
        /// </summary>
        public float B
        {
            get
            {
                return this.mB;
            }
        }

        /// <summary>
        /// C in A2L -- constant (offset) coefficient.
        /// </summary>
        public float C
        {
            get
            {
                return this.mC;
            }
        }

        /// <summary>
        /// D in A2L -- denominator square coefficient.
        /// </summary>
        public float D
        {
            get
            {
                return this.mD;
            }
        }

        /// <summary>
        /// E in A2L -- denominator linear coefficient.
        /// </summary>
        public float E
        {
            get
            {
                return this.mE;
            }
        }

        /// <summary>
        /// F in A2L -- denominator constant coefficient.
        /// </summary>
        public float F
        {
            get
            {
                return this.mF;
            }
        }

        /// <summary>
        /// true when expression is of the form y = Bx + C
        /// </summary>
        public bool IsBPlusC
        {
            get
            {
                // All comparisons are exact float equality, so a coefficient like 1e-9 counts as
                // nonzero.
                return (this.A == 0 && this.B != 0 && this.C != 0
                    && this.IsDenominatorEmpty);


            }
        }

        /// <summary>
        /// true when expression is of the form y = Bx
        /// </summary>
        public bool IsBOnly
        {
            get
            {
                // Differs from IsBPlusC only in requiring C == 0; the two are never both true.
                return (this.A == 0 && this.B != 0 && this.C == 0
                    && this.IsDenominatorEmpty);


            }
        }

        /// <summary>
        /// True when expression is of the form y = C
        /// </summary>
        public bool IsCOnly
        {
            get
            {
                // A constant conversion with x dropped entirely; B must be exactly 0.
                return (this.A == 0 && this.B == 0 && this.C != 0
                    && this.IsDenominatorEmpty);

            }
        }

        /// <summary>
        /// True when the denominator is 0(or F is 0 or 1) (D = 0 and E = 0)
        /// </summary>
        public bool IsDenominatorEmpty
        {
            get
            {
                // F of 0 and F of 1 both count as an empty denominator, so D = E = 0 with F = 0
                // still reports empty and the numerator-only forms apply.
                return (this.D == 0 && this.E == 0 && ((this.F == 0) || (this.F == 1)));

            }
        }

        /// <summary>
        /// true when A, B and C are all 0
        /// </summary>
        public bool IsNumeratorEmpty
        {
            get
            {
                return (this.A == 0 && this.B == 0 && this.C == 0);

            }
        }       

        /// <summary>
        /// True when the numerator has value and the denominator is empty
        /// </summary>
        public bool IsNumeratorOnly
        {
            get
            {
                // False for all-zero coefficients, since the numerator is then empty.
                return (!this.IsNumeratorEmpty && this.IsDenominatorEmpty);

            }
        }

        /// <summary>
        /// True when the conversion is a linear numerator only conversion (A = 0, B != 0, empty denominator)
        /// </summary>
        public bool IsLinearNumeratorOnly
        {
            get
            {
                // Unlike IsBPlusC and IsBOnly, C may be anything here, so this is true whenever
                // either of those is.
                return (IsDenominatorEmpty && this.A == 0 && this.B != 0);

            }
        }


        /// <summary>
        /// True when the conversion is linear in both numerator and denominator (A = 0, D = 0, B != 0, E != 0)
        /// </summary>
        public bool IsLinearGainOffsetOnly
        {
            get
            {
                // F is not checked, and C may be anything, so any F value passes.
                return (this.A == 0 && this.D == 0 && this.B != 0 && this.E != 0);

            }
        }

        /// <summary>
        /// True when the numerator is the constant 1 and the denominator is not empty
        /// </summary>
        public bool IsDenominatorOnly
        {
            get
            {
                // C must be exactly 1; a numerator like 2 with a nonempty denominator does not
                // qualify.
                return (this.A == 0 && this.B == 0 && this.C == 1 && !this.IsDenominatorEmpty);

            }
        }


        /// <summary>
        /// True if the conversion is y = x
        /// </summary>
        public bool IsEmptyConversion
        {
            get
            {
                // Identity only when B is exactly 1 and C exactly 0, with F of 0 or 1 allowed by
                // IsDenominatorEmpty.
                return (this.A == 0 && this.B == 1 && this.C == 0
                    && this.IsDenominatorEmpty);

            }
        }

        /// <summary>
        /// True when the conversion is like y = x / F
        /// </summary>
        public bool IsInversionGainOnly
        {
            get
            {
                // These flags are not exclusive. With F = 1 this is true together with
                // IsEmptyConversion, and for F = 2 it holds while IsDenominatorEmpty is false,
                // e.g. (0, 1, 0, 0, 0, 2).
                return (this.A == 0 && this.B == 1 && this.C == 0 && this.D == 0 && this.E == 0 && this.F != 0);

            }
        }

        /// <summary>
        /// True when the conversion is linear inversion offset only, y = x + C
        /// </summary>
        public bool IsInversionOffsetOnly
        {
            get
            {
                // Requires F to be exactly 1. Any coefficients that pass here also pass
                // IsInversionGainOffsetOnly, so callers checking both should test this one first.
                return (this.A == 0 && this.B == 1 && this.C != 0 && this.D == 0 && this.E == 0 && this.F == 1);

            }
        }

        /// <summary>
        /// True when the conversion is linear inversion gain and offset only.
        /// </summary>
        public bool IsInversionGainOffsetOnly
        {
            get
            {
                // Same as IsInversionOffsetOnly except that F may be any nonzero value, e.g. (0,
                // 1, 5, 0, 0, 2).
                return (this.A == 0 && this.B == 1 && this.C != 0 && this.D == 0 && this.E == 0 && this.F != 0);

            }
        }

        /// <summary>
        /// Gain of the inversion, the F coefficient
        /// </summary>
        public double InversionGain
        {
            get
            {
                // Returns F as it stands, widened to double; no division is done here.
                return this.F;
            }

        }

        /// <summary>
        /// Offset of the inversion, the negated C coefficient
        /// </summary>
        public double InversionOffset
        {
            get
            {
                // Sign is flipped, so C = 5 gives an offset of -5.0.
                return -this.C;
            }

        }
        #endregion


        #region "constructors"

        /// <summary>
        /// Returns a "Coefficients" struct with the given coefficients
        /// </summary>
        /// <param name="a">x^2 coefficient</param>
        /// <param name="b">x coefficient</param>
        /// <param name="c">constant/offset</param>
        /// <param name="d">denominator square coefficient</param>
        /// <param name="e">denominator linear cofficient</param>
        /// <param name="f">denominator constant coefficient</param>
        public Coefficients(float a, float b, float c, float d, float e, float f)
        {
            // A struct constructor must assign every field before returning.
            mA = a;
            mB = b;
            mC = c;
            mD = d;
            mE = e;
            mF = f;
        }

        /// <summary>
        /// Returns a "Coefficients" struct preloaded with passed values
        /// </summary>
        /// <param name="info">SerializationInfo </param>
        /// <param name="context">StreamingContext </param>
        public Coefficients(SerializationInfo info, StreamingContext context)
        {
            // Key names must match those written in GetObjectData; a missing key makes
            // deserialization throw.
            mA = info.GetSingle("A");
            mB = info.GetSingle("B");
            mC = info.GetSingle("C");
            mD = info.GetSingle("D");
            mE = info.GetSingle("E");
            mF = info.GetSingle("F");
        }

        /// <summary>
        /// Adds coefficients to given info
        /// </summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="context">StreamingContext</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Keys here are read back by the serialization constructor and must stay in step with
            // it.
            info.AddValue("A", this.A);
            info.AddValue("B", this.B);
            info.AddValue("C", this.C);
            info.AddValue("D", this.D);
            info.AddValue("E", this.E);
            info.AddValue("F", this.F);
        }

        #endregion

    }
}
