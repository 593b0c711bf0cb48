using System;

namespace ObdaFen.Common.Analysis { 

    /// <summary>
    /// Holds the available string formats of a complex number.
    /// </summary>
    public enum ComplexStringFormat {
        /// <summary>
        /// ToString(ComplexStringFormat) has no case for CARTESIAN, so it and any value outside
        /// this list fall through to the plain ToString().
        /// </summary>
        CARTESIAN = 0,
        POLAR_RAD = 1,
        POLAR_DEG = 2,
        CARTESIAN_COORDINATES = 3,
        POLAR_COORDINATES_RAD = 4,
        POLAR_COORDINATES_DEG = 5
    }
 
    /// <summary>
    /// Complex number container.
    /// </summary>
    public struct Complex {

        #region Member Variables

        /// <summary>
        /// Both parts are assigned only in the constructors, so a Complex never changes after it is
        /// built. default(Complex) and new Complex() are 0 + 0i.
        /// </summary>
        private double mReal; 
        private double mImag;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the real part of the complex number.
        /// </summary>
        /// <value>The real value of the complex number.</value>
        public double Real {
            get { return this.mReal; }
        }
            
        /// <summary>
        /// Gets the imaginary part of the complex number.
        /// </summary>
        /// <value>The imaginary value of the complex number.</value>
        public double Imaginary {
            get { return this.mImag; }
        }

        /// <summary>
        /// Gets the magnitude of the complex number.
        /// </summary>
        /// <value>The magnitude of the complex number.</value>
        public double Magnitude {
            // The squares are summed before the root, so small integers come out exact (3 + 4i
            // gives 5). A part beyond about 1e154 squares to infinity, and the magnitude becomes
            // infinity.
            get { return Math.Sqrt(mReal*mReal+mImag*mImag); }
        }

        /// <summary>
        /// Gets the phase of the complex number in radians.
        /// </summary>
        /// <value>The phase of the complex number in radians.</value>
        public double Phase {
            // Math.Atan2 returns an angle in [-π, π]: -1 + 0i gives π, 0 - 1i gives -π/2, and zero
            // gives 0. A negative-zero imaginary part with a negative real part yields -π rather
            // than π.
            get { return Math.Atan2(mImag, mReal); }
        }

        /// <summary>
        /// Gets the phase of the complex number in degrees.
        /// </summary>
        /// <value>The phase of the complex number in degrees.</value>
        public double Degrees {
            // This is the same range scaled to degrees, [-180, 180]; for example, 1 + 1i gives 45.
            get { return Phase  * 180 / Math.PI; }
        }


        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Complex"/> struct.
        /// </summary>
        /// <param name="real">The real value.</param>
        public Complex(double real) {
            this.mReal = real;
            // The float literal widens to exactly 0.0, so this builds a purely real number.
            this.mImag = 0f; 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Complex"/> struct.
        /// </summary>
        /// <param name="real">The real value.</param>
        /// <param name="imag">The imaginary value.</param>
        public Complex(double real, double imag)
        {
            this.mReal = real;
            this.mImag = imag;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Complex"/> struct.
        /// </summary>
        /// <param name="real">The real value.</param>
        /// <param name="imag">The imaginary value.</param>
        public Complex(float real, float imag) {
            // Floats widen to double without any change in value, so decimal fractions keep their
            // float rounding: 0.1f is stored as 0.100000001490116.
            this.mReal = real;
            this.mImag = imag; 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Complex"/> struct.
        /// </summary>
        /// <param name="real">The real value.</param>
        /// <param name="imag">The imaginary value.</param>
        public Complex(int real, int imag) {
            // Every int is exactly representable as a double, so no rounding occurs.
            this.mReal = real;
            this.mImag = imag;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Complex"/> struct.
        /// </summary>
        /// <param name="real">The real value.</param>
        /// <param name="imag">The imaginary value.</param>
        public Complex(uint real, uint imag) {
            // Every uint is exactly representable as a double, including values above
            // int.MaxValue.
            this.mReal = real;
            this.mImag = imag;
        }
           
        /// <summary>
        /// Converts to a string in cartesian form.
        /// </summary>
        /// <returns>A string representation of the complex number in cartesian form.</returns>
        public override string ToString()
        {
            // A negative imaginary part is shown with a minus sign and its absolute value, e.g. "2
            // - 3i". An imaginary part of zero, negative zero included, shows only the real part,
            // "2". Numbers use the current culture's formatting.
            if(Imaginary < 0)
                return String.Format("{0} - {1}i", Real, -Imaginary);
            else if(Imaginary == 0)
                return Real.ToString();
            else return String.Format("{0} + {1}i", Real, Imaginary);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A boxed Complex is compared with the exact component-wise ==, so NaN parts never
            // compare equal. Any other object, null included, goes to ValueType.Equals, which
            // returns false for a different type.
            if (obj is Complex)
                return (Complex)obj == this;
            return base.Equals(obj);    
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Converts to a string using the specified format.
        /// </summary>
        /// <param name="format">The desired complex number string format.</param>
        /// <returns>A string conversion using the specified string format.</returns>
        public string ToString(ComplexStringFormat format) {
            // Polar forms print the magnitude first. The angle comes from Phase or Degrees, so it
            // stays within [-π, π] or [-180, 180].
            switch(format) {
                case ComplexStringFormat.POLAR_DEG:
                    return String.Format("{0} {1} deg", Magnitude, Degrees);
                case ComplexStringFormat.POLAR_RAD:
                    return String.Format("{0} {1} rad", Magnitude, Phase);
                case ComplexStringFormat.CARTESIAN_COORDINATES:
                    return String.Format("({0}, {1})", Real, Imaginary); 
                case ComplexStringFormat.POLAR_COORDINATES_RAD:
                    return String.Format("({0}, {1})", Magnitude, Phase);
                case ComplexStringFormat.POLAR_COORDINATES_DEG:
                    return String.Format("({0}, {1})", Magnitude, Degrees);
                default:
                    return ToString(); 
            }
        }

        /// <summary>
        /// Adds the specified n1.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="n2">The n2.</param>
        /// <returns>A new instance of a complex number resulting from the addition of the
        /// two specified complex numbers.</returns>
        public static Complex Add(Complex n1, Complex n2) {
            return new Complex( n1.Real + n2.Real, n1.Imaginary + n2.Imaginary);
        }

        /// <summary>
        /// Subtracts the specified n1.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="n2">The n2.</param>
        /// <returns>A new instance of a complex number resulting from the subtraction of the
        /// two specified complex numbers.</returns>
        public static Complex Subtract(Complex n1, Complex n2) {
            return new Complex( n1.Real - n2.Real, n1.Imaginary - n2.Imaginary);
        }

        /// <summary>
        /// Multiplies the specified n1.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="n2">The n2.</param>
        /// <returns>A new instance of a complex number resulting from the multiplication of the
        /// two specified complex numbers.</returns>
        public static Complex Multiply(Complex n1, Complex n2) {
            double a = n1.Real;
            double b = n1.Imaginary;
            double c = n2.Real;
            double d = n2.Imaginary;
            // (a + bi)(c + di) = (ac − bd) + (ad + bc)i; for example, (1 + 2i)(3 + 4i) = -5 + 10i.
            return new Complex(a * c - b * d, a * d + b * c);
        }
        
        /// <summary>
        /// Divides the specified n1.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="n2">The n2.</param>
        /// <returns>A new instance of a complex number resulting from the division of the
        /// first specified complex number by the second.</returns>
        public static Complex Divide(Complex n1, Complex n2) {
            double a = n1.Real;
            double b = n1.Imaginary;
            double c = n2.Real;
            double d = n2.Imaginary;
            
            // Division multiplies by the conjugate of the divisor, so the denominator is |n2|².
            // Example: (1 + 2i)/(3 + 4i) has denom 25, real 11 and imag 2, giving 0.44 + 0.08i.
            double denom = c*c+d*d;
            double real = a*c+b*d;
            double imag = b*c-a*d;
            double newReal = 0;
            double newImag = 0;
            // This branch runs when the divisor is zero, or so small that its squares underflow to
            // zero (parts near 1e-200). Each part becomes an infinity signed by its numerator
            // part. A numerator part of exactly zero, or NaN, gives negative infinity, so this
            // branch never yields NaN.
            if (denom == 0)	{
                // division by zero, real(n1)/zero => +inf or -inf
                if (real > 0)
                    newReal = Double.PositiveInfinity;
                else
                    newReal = Double.NegativeInfinity;
                
                if (imag > 0)
                    newImag = Double.PositiveInfinity;
                else
                    newImag =Double.NegativeInfinity;
            } else {
                newReal = real/denom;
                newImag = imag/denom;
            }
            return new Complex(newReal, newImag);
        }
             
        /// <summary>
        /// Conjugates the specified n.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <returns>
        /// A complex number resulting from the conjugate of the specified complex number.
        /// </returns>
        public static Complex Conjugate(Complex n) {
            return new Complex(n.Real, -n.Imaginary);    
        }  

        /// <summary>
        /// Negates the specified n.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <returns>A complex number resulting from the negation of the specified complex number.
        /// </returns>
        public static Complex Negate(Complex n) {
            return new Complex(-n.Real, -n.Imaginary);    
        }

        /// <summary>
        /// Calculates the complex cosine of the specified value.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <returns>The complex cosine of the specified value.</returns>
        public static Complex Cos(Complex n) {
            // cos(a + bi) = cos a·cosh b − i·sin a·sinh b. For a real input this reduces to
            // Math.Cos. An imaginary part beyond about 710 makes cosh and sinh overflow to
            // infinity.
            return new Complex(Math.Cos(n.Real) * Math.Cosh(n.Imaginary),
                -(Math.Sin(n.Real) * Math.Sinh(n.Imaginary)));
        }

        /// <summary>
        /// Calculates the complex sine of the specified number.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <returns>The complex sine of the specified value.</returns>
        public static Complex Sin(Complex n) {
            // sin(a + bi) = sin a·cosh b + i·cos a·sinh b.
            return new Complex(Math.Sin(n.Real) * Math.Cosh(n.Imaginary),
                Math.Cos(n.Real) * Math.Sinh(n.Imaginary));
        }

        /// <summary>
        /// Calculates the complex tangent of the specified number.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <returns>The complex tangent of the specified value.</returns>
        public static Complex Tan(Complex n) {
            // The quotient goes through Divide, so wherever Cos comes out exactly zero the result
            // takes Divide's infinity branch.
            return Complex.Divide(Complex.Sin(n), Complex.Cos(n));
        }

        /// <summary>
        /// Calculates the complex hyperbolic cosine of the specified number.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <returns>The complex hyperbolic cosine of the specified value.</returns>
        public static Complex Cosh(Complex n)
        {
            // cosh(a + bi) = cosh a·cos b + i·sinh a·sin b.
            return new Complex((Math.Cosh(n.Real) * Math.Cos(n.Imaginary)),
                (Math.Sinh(n.Real) * Math.Sin(n.Imaginary)));
        }

        /// <summary>
        /// Calculates the complex hyperbolic sine of the specified number.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <returns>The complex hyperbolic sine of the specified value.</returns>
        public static Complex Sinh(Complex n) {
            // sinh(a + bi) = sinh a·cos b + i·cosh a·sin b.
            return new Complex((Math.Sinh(n.Real) * Math.Cos(n.Imaginary)),
                (Math.Cosh(n.Real) * Math.Sin(n.Imaginary)));
        }

        /// <summary>
        /// Calculates the complex hyperbolic tangent of the specified number.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <returns>The complex hyperbolic tangent of the specified value.</returns>
        public static Complex Tanh(Complex n) {
            // As with Tan, an exactly zero Cosh sends the quotient through Divide's infinity
            // branch.
            return Complex.Divide(Complex.Sinh(n), Complex.Cosh(n));
        }

        /// <summary>
        /// Creates a new complex number from the given polar coordinates.
        /// </summary>
        /// <param name="magnitude">Magnitude of the complex number.</param>
        /// <param name="phase">Phase of the complex number.</param>
        /// <returns>A new complex number instance resulting from the given polar coordinates.</returns>
        public static Complex FromPolarCoordinates(double magnitude, double phase) {
            // A negative magnitude lands on the opposite side of the origin. Rounding in cos and
            // sin leaves tiny residues: (1, π/2) gives about 6e-17 + 1i, not exactly IMAGINARYONE.
            return new Complex(magnitude * Math.Cos(phase), magnitude * Math.Sin(phase));     
        }

        /// <summary>
        /// Calculates the complex square root of the specified complex number.
        /// </summary>
        /// <param name="n">The complex number to get the square root of.</param>
        /// <returns>The complex square root of the specified complex number.</returns>
        public static Complex Sqrt(Complex n) {
             // This is the principal root. Phase lies in [-π, π], so the halved angle lies in
             // [-π/2, π/2] and the real part is never negative. For -4, the phase π halves to π/2,
             // giving about 0 + 2i.
             return Complex.FromPolarCoordinates(Math.Sqrt(n.Magnitude), n.Phase / 2.0);   
        }

        /// <summary>
        /// Calculates the complex reciprocal of the specified complex number.
        /// </summary>
        /// <param name="n">The complex number to get the reciprocal of.</param>
        /// <returns>The complex reciprocal of the specified complex number.</returns>
        public static Complex Reciprocal(Complex n) {
            // Zero maps to zero here instead of reaching Divide's infinity branch.
            if(n == Complex.ZERO)
                return Complex.ZERO;
            return Complex.ONE / n;
        }

        /// <summary>
        /// Calculates the specified complex number raised to the given power.
        /// </summary>
        /// <param name="n">The complex number to be raised to the given power.</param>
        /// <param name="power">Power.</param>
        /// <returns>The specified complex number raised to the given power.</returns>
        public static Complex Pow(Complex n, double power) {
            // The checks run in this order. A zero base therefore yields ZERO for every power,
            // including 0 and negative powers. Power 0 yields ONE, and power 1 returns the input
            // unchanged.
            if(n == Complex.ZERO)
                return Complex.ZERO;
            if(power == 0)
                return Complex.ONE;
            if(power == 1)
                return n;
            // This is De Moivre's rule: the magnitude is raised to the power and the angle
            // multiplied. For (1 + i)², √2 becomes 2 and π/4 becomes π/2, giving about 0 + 2i. The
            // angle is not wrapped back into [-π, π].
            return Complex.FromPolarCoordinates(Math.Pow(n.Magnitude, power), n.Phase * power);
        }

        /// <summary>
        /// Calculates the first complex number raised to the power of the second complex number.
        /// </summary>
        /// <param name="n1">The base complex number.</param>
        /// <param name="n2">The power complex number.</param>
        /// <returns>The first complex number raised to the power of the second complex number.</returns>
        public static Complex Pow(Complex n1, Complex n2) {
            if(n1 == Complex.ZERO)
                return Complex.ZERO;
            return Complex.Exp(Complex.Multiply(n2, Complex.Log(n1)));
        }

        /// <summary>
        /// Calculates the base 10 logarithm of the specified complex number.
        /// </summary>
        /// <param name="n">The complex number to get the logarithm of.</param>
        /// <returns>The base 10 logarithm of the specified complex number.</returns>
        public static Complex Log10(Complex n) {
            return new Complex(Math.Log10(n.Magnitude), n.Phase / Math.Log(10));
        }

        /// <summary>
        /// Calculates the logarithm of a complex number for a specified base.
        /// </summary>
        /// <param name="n">The complex number for which a logarithm is desired.</param>
        /// <param name="baseValue">The base of the logarithm.</param>
        /// <returns>The logarithm of the complex number for the base specified by baseValue.</returns>
        public static Complex Log(Complex n, double baseValue) {
            return new Complex(Math.Log(n.Magnitude, baseValue), n.Phase / Math.Log(baseValue));
        }

        /// <summary>
        /// Calculates the natural logarithm of a specified complex number.
        /// </summary>
        /// <param name="n">The complex number for which a logarithm is desired.</param>
        /// <returns>The natural logarithm of n.</returns>
        public static Complex Log(Complex n) {
            return new Complex(Math.Log(n.Magnitude), n.Phase);
        }

        /// <summary>
        /// Calculates e raised to the power of the given complex number.
        /// </summary>
        /// <param name="n">The complex number the e will be raised to.</param>
        /// <returns>e raised to the power of the given complex number.</returns>
        public static Complex Exp(Complex n) {
            return Complex.FromPolarCoordinates(Math.Exp(n.Real), n.Imaginary);
        }

        /// <summary>
        /// Converts the specified real value to a complex number.
        /// </summary>
        /// <param name="real">The real value.</param>
        /// <returns>A complex number whose real value is the given real value.</returns>
        public static Complex ToComplex(double real) {
            return new Complex(real);
        }

        /// <summary>
        /// Calculates a complex number of the form e^(-i*phi).
        /// </summary>
        /// <param name="phi">The angle phi (in radians).</param>
        /// <returns>The evaluation of the complex number e^(-i*phi) given phi as the angle in radians.</returns>
        public static Complex EToNegativePhi(double phi) {
            // This is Euler's formula with the sign flipped, cos φ − i·sin φ, the conjugate of
            // EToPositivePhi. φ = π/2 gives about 0 − 1i.
            return new Complex(Math.Cos(phi), -Math.Sin(phi)); 
        }

        /// <summary>
        /// Calculates a complex number of the form e^(i*phi).
        /// </summary>
        /// <param name="phi">The angle phi (in radians).</param>
        /// <returns>The evaluation of the complex number e^(i*phi) given phi as the angle in radians.</returns>
        public static Complex EToPositivePhi(double phi) {
            // cos φ + i·sin φ has magnitude 1 up to rounding. W in FourierTransform passes a
            // negative angle here.
            return new Complex(Math.Cos(phi), Math.Sin(phi)); 
        }

        /// <summary>
        /// Converts a float array to a Complex array.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>A compelx data array from a real float data array of the same length.</returns>
        public static Complex[] ToComplex(float[] x) {
            // A null array throws at x.Length, and an empty array yields an empty result. Elements
            // keep their order and get zero imaginary parts.
            var result = new Complex[x.Length];
            int count = 0;
            foreach(float f in x)
                result[count++] = new Complex(f);
            return result;
        }

        /// <summary>
        /// Converts a double array to a Complex array.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>A compelx data array from a real double data array of the same length.</returns>
        public static Complex[] ToComplex(double[] x) {
            // This is the same conversion for doubles; every imaginary part is zero.
            var result = new Complex[x.Length];
            int count = 0;
            foreach(double f in x)
                result[count++] = new Complex(f);
            return result;
        }

        public static Complex ONE = new Complex(1, 0);
        public static Complex IMAGINARYONE = new Complex(0, 1); 
        public static Complex ZERO = new Complex(0, 0); 

        #region Overloaded Operator Methods

        // Negation Operator (Unary)
        /// <summary>
        /// Implements the operator -.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <returns>A new complex number for which holds n = -n</returns>
        public static Complex operator -(Complex n) {
            return Complex.Negate(n);   
        }

        // Arithmetic Operators (addition)
        /// <summary>
        /// Implements the operator +.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="n2">The n2.</param>
        /// <returns>A new complex number for which holds n1 + n2.</returns>
        public static Complex operator +(Complex n1, Complex n2) {
            return Complex.Add(n1, n2); 
        }

        /// <summary>
        /// Implements the operator +.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <param name="real">The real.</param>
        /// <returns>A new complex number for which holds n + real</returns>
        public static Complex operator +(Complex n, double real) {
            // Adding a real number shifts only the real part; the imaginary part passes through
            // untouched.
            return new Complex(n.Real + real, n.Imaginary);    
        }

        /// <summary>
        /// Implements the operator +.
        /// </summary>
        /// <param name="real">The real.</param>
        /// <param name="n">The n.</param>
        /// <returns>A new complex number for which holds real + n.</returns>
        public static Complex operator +(double real, Complex n) {
            return new Complex(n.Real + real, n.Imaginary);    
        }

        /// <summary>
        /// Implements the operator +.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <param name="real">The real.</param>
        /// <returns>A new complex number for which holds n + real</returns>
        public static Complex operator +(Complex n, float real) {
            return new Complex(n.Real + real, n.Imaginary);   
        }

        /// <summary>
        /// Implements the operator +.
        /// </summary>
        /// <param name="real">The real.</param>
        /// <param name="n">The n.</param>
        /// <returns>A new complex number for which holds real + n.</returns>
        public static Complex operator +(float real, Complex n) {
            return new Complex(n.Real + real, n.Imaginary);   
        }

        // Arithmetic Operators (subtraction)
        /// <summary>
        /// Implements the operator -.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="n2">The n2.</param>
        /// <returns>A new complex number for which holds n1 - n2.</returns>
        public static Complex operator -(Complex n1, Complex n2) {
            return Complex.Subtract(n1, n2);   
        }

        /// <summary>
        /// Implements the operator -.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <param name="real">The real.</param>
        /// <returns>A new complex number for which holds n - real.</returns>
        public static Complex operator -(Complex n, double real) {
            return new Complex(n.Real - real, n.Imaginary);   
        }

        /// <summary>
        /// Implements the operator -.
        /// </summary>
        /// <param name="real">The real.</param>
        /// <param name="n">The n.</param>
        /// <returns>A new complex number for which holds real - n.</returns>
        public static Complex operator -(double real, Complex n) {
            // Subtracting from a real negates the imaginary part: 5 − (2 + 3i) = 3 − 3i.
            return new Complex(real-n.Real, -n.Imaginary);   
        }

        /// <summary>
        /// Implements the operator -.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <param name="real">The real.</param>
        /// <returns>A new complex number for which holds n - real.</returns>
        public static Complex operator -(Complex n, float real) {
            return new Complex(n.Real - real, n.Imaginary);
        }

        /// <summary>
        /// Implements the operator -.
        /// </summary>
        /// <param name="real">The real.</param>
        /// <param name="n">The n.</param>
        /// <returns>A new complex number for which holds real - n.</returns>
        public static Complex operator -(float real, Complex n) {
            // The same rule applies for floats, which are widened to double first.
            return new Complex(real-n.Real, -n.Imaginary);
        }

        // Arithmetic Operators (multiplication)
        /// <summary>
        /// Implements the operator *.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="n2">The n2.</param>
        /// <returns>A new complex number for which holds n1 * n2.</returns>
        public static Complex operator *(Complex n1, Complex n2) {
            return Complex.Multiply(n1, n2);   
        }

        /// <summary>
        /// Implements the operator *.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="num">The number.</param>
        /// <returns>A new complex number for which holds n1 * num.</returns>
        public static Complex operator *(Complex n1, double num) {
            // The real factor is wrapped as num + 0i and goes through the full Multiply, so (2 +
            // 3i)·2 = 4 + 6i.
            return Complex.Multiply(n1, new Complex(num, 0));   
        }

        /// <summary>
        /// Implements the operator *.
        /// </summary>
        /// <param name="num">The number.</param>
        /// <param name="n">The n.</param>
        /// <returns>A new complex number for which holds num * n.</returns>
        public static Complex operator *(double num, Complex n) {
            return Complex.Multiply(n, new Complex(num, 0));   
        }

        /// <summary>
        /// Implements the operator *.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="num">The number.</param>
        /// <returns>A new complex number for which holds n1 * num.</returns>
        public static Complex operator *(Complex n1, float num) {
            return Complex.Multiply(n1, new Complex(num, 0)); 
        }

        /// <summary>
        /// Implements the operator *.
        /// </summary>
        /// <param name="num">The number.</param>
        /// <param name="n">The n.</param>
        /// <returns>A new complex number for which holds num * n.</returns>
        public static Complex operator *(float num, Complex n) {
            return Complex.Multiply(n, new Complex(num, 0)); 
        }

        // Arithmetic Operators (division)
        /// <summary>
        /// Implements the operator /.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="n2">The n2.</param>
        /// <returns>A new complex number for which holds n1 / n2.</returns>
        public static Complex operator /(Complex n1, Complex n2) {
            return Complex.Divide(n1, n2);   
        }

        /// <summary>
        /// Implements the operator /.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <param name="num">The number.</param>
        /// <returns>A new complex number for which holds n / num.</returns>
        public static Complex operator /(Complex n, double num) {
            // The real divisor is wrapped as num + 0i, so a zero divisor takes Divide's infinity
            // branch.
            return Complex.Divide(n, new Complex(num, 0));   
        }

        /// <summary>
        /// Implements the operator /.
        /// </summary>
        /// <param name="num">The number.</param>
        /// <param name="n">The n.</param>
        /// <returns>A new complex number for which holds num / n.</returns>
        public static Complex operator /(double num, Complex n) {
            // A real dividend is wrapped as num + 0i: 1 / (0 + 1i) = 0 − 1i.
            return Complex.Divide(new Complex(num, 0), n);   
        }

        /// <summary>
        /// Implements the operator /.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <param name="num">The number.</param>
        /// <returns>A new complex number for which holds n / num.</returns>
        public static Complex operator /(Complex n, float num) {
            return Complex.Divide(n, new Complex(num, 0));  
        }

        /// <summary>
        /// Implements the operator /.
        /// </summary>
        /// <param name="num">The number.</param>
        /// <param name="n">The n.</param>
        /// <returns>A new complex number for which holds num / n.</returns>
        public static Complex operator /(float num, Complex n) {
            return Complex.Divide(new Complex(num, 0), n);   
        }

        // Exponentiation Operators
        /// <summary>
        /// Implements the operator ^.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="n">The n.</param>
        /// <returns>A new complex number for which holds n1 ^ n.</returns>
        public static Complex operator ^(Complex n1, double n) {
            // C# keeps XOR precedence for ^, below + and *. So 2 * n ^ 2 parses as (2 * n) ^ 2,
            // and n ^ 2 == m parses as n ^ (2 == m); parenthesise the power.
            return Complex.Pow(n1, n);  
        }

        /// <summary>
        /// Implements the operator ^.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="n">The n.</param>
        /// <returns>A new complex number for which holds n1 ^ n.</returns>
        public static Complex operator ^(Complex n1, float n) {
            return Complex.Pow(n1, (double)n); 
        }

        /// <summary>
        /// Implements the operator ^.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="n">The n.</param>
        /// <returns>A new complex number for which holds n1 ^ n.</returns>
        public static Complex operator ^(Complex n1, int n) {
            // Integer powers go through the polar Pow, so (0 + 1i) ^ 2 gives about -1 + 1.2e-16i
            // rather than exactly -1.
            return Complex.Pow(n1, (double)n); 
        }

        /// <summary>
        /// Implements the operator ^.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="n">The n.</param>
        /// <returns>A new complex number for which holds n1 ^ n.</returns>
        public static Complex operator ^(Complex n1, uint n) {
            return Complex.Pow(n1, (double)n); 
        }

        /// <summary>
        /// Implements the operator ^.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="n2">The n2.</param>
        /// <returns>A new complex number for which holds n1 ^ n2.</returns>
        public static Complex operator ^(Complex n1, Complex n2) {
            return Complex.Pow(n1, n2); 
        }

        // Equality Operators (Complex)
        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="n2">The n2.</param>
        /// <returns>If n1 = n2 then true, otherwise false.</returns>
        public static bool operator ==(Complex n1, Complex n2) {
            // This is an exact comparison with no tolerance. NaN parts never match, 0.0 equals
            // -0.0, and results built from cos and sin rarely equal round values.
            return ((n1.Real == n2.Real) && (n1.Imaginary == n2.Imaginary));
        }

        // Equality Operators (double)
        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <param name="real">The real.</param>
        /// <returns>If n = real then true, otherwise false.</returns>
        public static bool operator ==(Complex n, double real) {
            // A Complex equals a real only when its imaginary part is exactly zero.
            return (n.Real == real && n.Imaginary == 0);
        }

        // Equality Operators (float)
        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <param name="real">The real.</param>
        /// <returns>If n = real then true, otherwise false.</returns>
        public static bool operator ==(Complex n, float real) {
            // The float is widened before comparing, so new Complex(0.1) == 0.1f is false: 0.1f
            // widens to 0.100000001490116.
            return (n.Real == real && n.Imaginary == 0);
        }

        // Equality Operators (int)
        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <param name="real">The real.</param>
        /// <returns>If n = real then true, otherwise false.</returns>
        public static bool operator ==(Complex n, int real) {
            return (n.Real == real && n.Imaginary == 0);
        }

        // Equality Operators (uint)
        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <param name="real">The real.</param>
        /// <returns>If n = real then true, otherwise false.</returns>
        public static bool operator ==(Complex n, uint real) {
            return (n.Real == real && n.Imaginary == 0);
        }

        // Inequality Operators (Complex)
        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="n1">The n1.</param>
        /// <param name="n2">The n2.</param>
        /// <returns>If n1 != n2 then true, otherwise false.</returns>
        public static bool operator !=(Complex n1, Complex n2) {
            // != is defined as the negation of ==, so a value with a NaN part is != to every
            // value, itself included.
            return !(n1 == n2);
        }

        // Inequality Operators (double)
        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <param name="real">The real.</param>
        /// <returns>If n != real then true, otherwise false.</returns>
        public static bool operator !=(Complex n, double real) {
            return !(n == real);   
        }

        // Inequality Operators (float)
        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <param name="real">The real.</param>
        /// <returns>If n != real then true, otherwise false.</returns>
        public static bool operator !=(Complex n, float real) {
            return !(n == real);   
        }

        // Inequality Operators (int)
        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <param name="real">The real.</param>
        /// <returns>If n != real then true, otherwise false.</returns>
        public static bool operator !=(Complex n, int real) {
            return !(n == real);   
        }

        // Inequality Operators (uint)
        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <param name="real">The real.</param>
        /// <returns>If n != real then true, otherwise false.</returns>
        public static bool operator !=(Complex n, uint real) {
            return !(n == real);   
        }
        #endregion
    }
}
