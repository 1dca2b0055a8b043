/*
 * Factories for easing closures over a 0..1 progress value. Most blend a Tweeners curve with the
 * identity as amount * f(r) + (1 - amount) * r, so amount 0 gives linear motion and 1 gives the
 * pure curve; the Quad in and out builders spell the same blend out inline. Cubic also builds
 * timing-curve Beziers with end points fixed at 0 and 1: an inverse solves the time polynomial for
 * the curve parameter, which then drives the value polynomial or
 * MathHelper.CubicBezierInterpolation. Settings are captured when a closure is built.
 */
namespace Evtero.Utils
{
    public static class TweenersBulder
    {
        public static class Quad
        {
            public static System.Func<float, float> BuildEaseInOnUnitInterval(float amount)
            {
                // Expands to amount * r² + (1 - amount) * r; with amount 1 and r 0.5 the result is
                // 0.25, and with amount 0.5 it is 0.375.
                return r => amount * r * r - amount * r + r;
            }

            public static System.Func<float, float> BuildEaseOutOnUnitInterval(float amount)
            {
                // Blends r with the ease-out 2r - r²; with amount 1 and r 0.5 the result is -0.25
                // + 0.5 + 0.5 = 0.75.
                return r => -amount * r * r + amount * r + r;
            }

            public static System.Func<float, float> BuildEaseInOutOnUnitInterval(float amount)
            {
                return r => amount * Evtero.Utils.Tweeners.Quad.EaseInOutOnUnitInterval(r) + (1.0f - amount) * r;
            }

            public static System.Func<float, float> BuildEaseOutInOnUnitInterval(float amount)
            {
                return r => amount * Evtero.Utils.Tweeners.Quad.EaseOutInOnUnitInterval(r) + (1.0f - amount) * r;
            }
        }

        public static class Cubic
        {
            public static System.Func<float, float> BuildEaseInOnUnitInterval(float amount)
            {
                return r => amount * Evtero.Utils.Tweeners.Cubic.EaseInOnUnitInterval(r) + (1.0f - amount) * r;
            }

            public static System.Func<float, float> BuildEaseOutOnUnitInterval(float amount)
            {
                return r => amount * Evtero.Utils.Tweeners.Cubic.EaseOutOnUnitInterval(r) + (1.0f - amount) * r;
            }

            public static System.Func<float, float> BuildEaseInOutOnUnitInterval(float amount)
            {
                return r => amount * Evtero.Utils.Tweeners.Cubic.EaseInOutOnUnitInterval(r) + (1.0f - amount) * r;
            }

            public static System.Func<float, float> BuildEaseOutInOnUnitInterval(float amount)
            {
                return r => amount * Evtero.Utils.Tweeners.Cubic.EaseOutInOnUnitInterval(r) + (1.0f - amount) * r;
            }

            /// <summary>
            /// The first two control values shape the time axis and the last two the value axis:
            /// progress t is mapped to the curve parameter s at which the time polynomial equals t,
            /// and the value polynomial is then evaluated at s.
            /// </summary>
            public static System.Func<float, float> BuildBezierOnUnitInterval(float timeCp1, float timeCp2, float cp1, float cp2)
            {
                var inverseFunc = BuildInverseCubicBezierOnUnitInterval(timeCp1, timeCp2);
                var bezierFunc = BuildBezierOnUnitInterval(cp1, cp2);

                return t => bezierFunc(inverseFunc(t));
            }

            public static System.Func<float, float, float, float> BuildBezier(float timeCp1, float timeCp2, float cp1, float cp2)
            {
                var inverseFunc = BuildInverseCubicBezierOnUnitInterval(timeCp1, timeCp2);

                // The arguments are start value, end value and progress; the two value control
                // points are passed in as given, between s and e.
                return (s, e, a) => MathHelper.CubicBezierInterpolation(s, cp1, cp2, e, inverseFunc(a));
            }

            /// <summary>
            /// A cubic Bezier with end points 0 and 1, expanded into a t³ + b t² + c t; cp1 1/3 and
            /// cp2 2/3 give a = 0, b = 0, c = 1, the identity.
            /// </summary>
            public static System.Func<float, float> BuildBezierOnUnitInterval(float cp1, float cp2)
            {
                var a = 3.0f * cp1 - 3.0f * cp2 + 1.0f;
                var b = -6.0f * cp1 + 3.0f * cp2;
                var c = 3.0f * cp1;
                return t =>
                {
                    var t2 = t * t;
                    var t3 = t2 * t;
                    return a * t3 + b * t2 + c * t;
                };
            }

            /// <summary>
            /// Returns s solving a s³ + b s² + c s = t, with the same coefficients as the forward
            /// polynomial.
            /// </summary>
            public static System.Func<float, float> BuildInverseCubicBezierOnUnitInterval(float cp1, float cp2)
            {
                var a = 3.0f * cp1 - 3.0f * cp2 + 1.0f;
                var b = -6.0f * cp1 + 3.0f * cp2;
                var c = 3.0f * cp1;

                // With a near zero the cubic drops to b s² + c s - t = 0, solved by (sqrt(c² +
                // 4bt) - c) / (2b); cp1 0 and cp2 1/3 give b = 1 and c = 0, so s = sqrt(t).
                if (System.Math.Abs(a) < 0.00001f)
                {
                    // a and b both zero force cp1 1/3 and cp2 2/3, so c is 1 and s equals t
                    // exactly.
                    if (System.Math.Abs(b) < 0.00001f)
                    {
                        return t => t;
                    }

                    var fourParam = 4.0f * b;
                    var sqrAParam = c * c;
                    var csParam = 1.0f / (2.0f * b);
                    var cbParam = c / (2.0f * b);
                    return t => (float) (System.Math.Sqrt((sqrAParam + fourParam * t)) * csParam - cbParam);
                }

                // https://forum.processing.org/one/topic/how-to-get-the-cubic-bezier-192.html

                var bb = b * b;
                var aa = a * a;
                var eAThirdParam = b * b * b;
                var discr = 3.0f * a * c - bb;

                // Substituting s = x + xC0 removes the square term and leaves the depressed cubic
                // x³ + p x + q = 0, where xC1 is p and q falls linearly with t.
                var xC0 = -b / (3.0f * a);
                var xC1 = discr / (3.0f * aa);
                System.Func<float, float> inverseFunc;
                // With p near zero the equation is x³ = -q, so x is the real cube root of -q; it
                // is written with Sign and Abs because Math.Pow returns NaN for a negative base.
                if (System.Math.Abs(xC1) < 0.001)
                {
                    var caParam = (2.0f * eAThirdParam - 9.0f * a * b * c) / (27.0f * aa * a);
                    var cbParam = -1.0f / a;

                    inverseFunc = t =>
                    {
                        var xParam = caParam + cbParam * t;
                        var cubeRootedParam = -System.Math.Sign(xParam) * (float) System.Math.Pow(System.Math.Abs(xParam), 1.0f / 3.0f);
                        var x = xC0 + cubeRootedParam;

                        if (x < 0.0f)
                        {
                            return 0.0f;
                        }

                        if (x > 1.0f)
                        {
                            return 1.0f;
                        }

                        return x;
                    };
                }
                else if (xC1 > 0.0f)
                {
                    // p above zero means a single real root, from the hyperbolic form -2 sqrt(p/3)
                    // sinh(asinh(y) / 3); xParam is y, and the log expression is asinh written
                    // out.
                    var xCa1 = (float) (-2.0f * System.Math.Sqrt(xC1 / 3.0f));
                    var xP1 = (float) System.Math.Sqrt(3.0f / xC1);

                    var xCb0 = -(9.0f * a * b * c - 2.0f * eAThirdParam) * xP1 / (6.0f * a * discr);
                    var xCb1 = -9.0f * a * xP1 / (2.0f * discr);

                    inverseFunc = t =>
                    {
                        var xParam = xCb0 + xCb1 * t;

                        var ss = System.Math.Sinh(System.Math.Log(xParam + System.Math.Sqrt(xParam * xParam + 1.0f)) / 3.0);
                        var x = (float) (xCa1 * ss) + xC0;

                        if (x < 0.0f)
                        {
                            return 0.0f;
                        }

                        if (x > 1.0f)
                        {
                            return 1.0f;
                        }

                        return x;
                    };
                }
                else
                {
                    // p below zero allows three real roots in cosine form, chosen by the offset 0,
                    // -2π/3 or -4π/3 added inside the cosine.
                    const double RoorNumber = -2.0 * System.Math.PI / 3.0;
                    var xCa1 = (float) (2.0f * System.Math.Sqrt(-xC1 / 3.0f));

                    var yyP1 = (float) System.Math.Sqrt(-3.0f / xC1);

                    var xCb0 = -(9.0f * a * b * c - 2.0f * eAThirdParam) * yyP1 / (6.0f * a * discr);
                    var xCb1 = -9.0f * a * yyP1 / (2.0f * discr);

                    // sa, sp and ss are the coefficients 3a, 2b and c of the time polynomial's
                    // derivative, and ssa and ssb are its roots, the turning points of the time
                    // curve.
                    var sa = 9.0f * cp1 - 9.0f * cp2 + 3.0f;
                    var sp = -12.0f * cp1 + 6.0f * cp2;
                    var ss = 3.0f * cp1;

                    var sd = sp * sp - 4.0f * sa * ss;
                    sd = (float) System.Math.Sqrt(sd);

                    var ssa = (-sp + sd) / (2.0f * sa);
                    var ssb = (-sp - sd) / (2.0f * sa);

                    var rootNumber = RoorNumber;

                    // Both turning points at or below 0 select offset 0, both at or above 1 select
                    // -4π/3, and otherwise -2π/3 stays; a negative discriminant makes them NaN,
                    // every comparison fails and -2π/3 stays.
                    if (ssa <= 0.0f && ssb <= 0.0f)
                    {
                        rootNumber = 0.0;
                    }
                    else if (ssa >= 1.0f && ssb >= 1.0f)
                    {
                        rootNumber *= 2.0;
                    }

                    inverseFunc = t =>
                    {
                        var xParam = xCb0 + xCb1 * t;

                        float x;

                        // Acos only accepts |y| up to 1; beyond that, the cosh form with acosh
                        // written out gives the real root.
                        if (System.Math.Abs(xParam) < 1.0f)
                        {
                            x = xCa1 * (float) System.Math.Cos(System.Math.Acos(xParam) / 3.0 + rootNumber) + xC0;
                        }
                        else
                        {
                            var ch = System.Math.Cosh(System.Math.Log(System.Math.Abs(xParam) + System.Math.Sqrt(xParam * xParam - 1)) / 3.0);

                            x = xCa1 * System.Math.Sign(xParam) * (float)ch + xC0;
                        }

                        if (x < 0.0f)
                        {
                            // Unlike the other branches, a root outside [0, 1] falls back to t
                            // itself instead of being clamped.
                            return t;
                        }

                        if (x > 1.0f)
                        {
                            return t;
                        }

                        return x;
                    };
                }

                return inverseFunc;
            }
        }

        /// <summary>
        /// Quint versions of the Cubic blends; with amount 0.25 and r 0.5 the output is 0.25 times
        /// the Quint curve value plus 0.375.
        /// </summary>
        public static class Quint
        {
            public static System.Func<float, float> BuildEaseInOnUnitInterval(float amount)
            {
                return r => amount * Evtero.Utils.Tweeners.Quint.EaseInOnUnitInterval(r) + (1.0f - amount) * r;
            }

            public static System.Func<float, float> BuildEaseOutOnUnitInterval(float amount)
            {
                return r => amount * Evtero.Utils.Tweeners.Quint.EaseOutOnUnitInterval(r) + (1.0f - amount) * r;
            }

            public static System.Func<float, float> BuildEaseInOutOnUnitInterval(float amount)
            {
                return r => amount * Evtero.Utils.Tweeners.Quint.EaseInOutOnUnitInterval(r) + (1.0f - amount) * r;
            }

            public static System.Func<float, float> BuildEaseOutInOnUnitInterval(float amount)
            {
                return r => amount * Evtero.Utils.Tweeners.Quint.EaseOutInOnUnitInterval(r) + (1.0f - amount) * r;
            }
        }

        /// <summary>
        /// Quart versions of the same blend; amount is not limited, so values above 1 or below 0
        /// extrapolate past the pure curve or the identity.
        /// </summary>
        public static class Quart
        {
            public static System.Func<float, float> BuildEaseInOnUnitInterval(float amount)
            {
                return r => amount * Evtero.Utils.Tweeners.Quart.EaseInOnUnitInterval(r) + (1.0f - amount) * r;
            }

            public static System.Func<float, float> BuildEaseOutOnUnitInterval(float amount)
            {
                return r => amount * Evtero.Utils.Tweeners.Quart.EaseOutOnUnitInterval(r) + (1.0f - amount) * r;
            }

            public static System.Func<float, float> BuildEaseInOutOnUnitInterval(float amount)
            {
                return r => amount * Evtero.Utils.Tweeners.Quart.EaseInOutOnUnitInterval(r) + (1.0f - amount) * r;
            }

            public static System.Func<float, float> BuildEaseOutInOnUnitInterval(float amount)
            {
                return r => amount * Evtero.Utils.Tweeners.Quart.EaseOutInOnUnitInterval(r) + (1.0f - amount) * r;
            }
        }
    }
}
