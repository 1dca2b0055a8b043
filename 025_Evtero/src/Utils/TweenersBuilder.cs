/*
 * Builds easing delegates on [0, 1]. The Quad, Cubic, Quint and Quart builders each capture a
 * strength a and blend the matching Tweeners curve with the identity as a·ease(r) + (1 − a)·r, so
 * a=0 gives a straight line and a=1 gives the plain curve. Because every eased curve is 0 at r=0
 * and 1 at r=1, the blend keeps both ends for any a. Cubic also builds timed Bézier curves: it
 * inverts a cubic in time by solving the polynomial in closed form, then passes the parameter it
 * finds to a value curve.
 */
using System;

namespace Evtero.Utils
{
	public static class TweenersBuilder
	{
		public static class Quad
		{
			public static Func<float, float> BuildEaseInOnUnitInterval(float a)
			{
				float _a = a;
				// Expanded form of a·r² + (1 − a)·r; with a=0.5 and r=0.5 it gives 0.125 − 0.25 +
				// 0.5 = 0.375.
				return (r) => _a * r * r - _a * r + r;
			}

			public static Func<float, float> BuildEaseOutOnUnitInterval(float a)
			{
				float _a = a;
				// Expanded form of a·r·(2 − r) + (1 − a)·r, which is the Quad ease-out blended
				// with the identity.
				return (r) => -_a * r * r + _a * r + r;
			}

			public static Func<float, float> BuildEaseInOutOnUnitInterval(float a)
			{
				float _a = a;
				// With a=0.5 and r=0.75, the Quad in-out gives 0.875, so the result is 0.4375 +
				// 0.375 = 0.8125.
				return (r) => _a * Tweeners.Quad.EaseInOutOnUnitInterval(r) + (1.0f - _a) * r;
			}

			public static Func<float, float> BuildEaseOutInOnUnitInterval(float a)
			{
				float _a = a;
				return (r) => _a * Tweeners.Quad.EaseOutInOnUnitInterval(r) + (1.0f - _a) * r;
			}
		}
		
		public static class Cubic
		{
			public static Func<float, float> BuildEaseInOnUnitInterval(float a)
			{
				float _a = a;
				// With a=0.5 and r=0.5, the cubic ease-in gives 0.5·0.125 + 0.5·0.5 = 0.3125.
				return (r) => _a * Tweeners.Cubic.EaseInOnUnitInterval(r) + (1.0f - _a) * r;
			}

			public static Func<float, float> BuildEaseOutOnUnitInterval(float a)
			{
				float _a = a;
				return (r) => _a * Tweeners.Cubic.EaseOutOnUnitInterval(r) + (1.0f - _a) * r;
			}

			public static Func<float, float> BuildEaseInOutOnUnitInterval(float a)
			{
				float _a = a;
				return (r) => _a * Tweeners.Cubic.EaseInOutOnUnitInterval(r) + (1.0f - _a) * r;
			}

			public static Func<float, float> BuildEaseOutInOnUnitInterval(float a)
			{
				float _a = a;
				return (r) => _a * Tweeners.Cubic.EaseOutInOnUnitInterval(r) + (1.0f - _a) * r;
			}

			/// <summary>
			/// Builds cubic bezier function that receives values in a time interval as [0.0, 1.0]
			/// and returns values in a parameter interval as [0.0, 1.0].
			/// </summary>
			/// <param name="timeCp1">The 1st bezier control point in time.</param>
			/// <param name="timeCp2">The 2nd bezier control point in time.</param>
			/// <param name="cp1">The 1st bezier control point in value.</param>
			/// <param name="cp2">The 2nd bezier control point in value.</param>
			public static Func<float, float> BuildBezierOnUnitInterval(float timeCp1, float timeCp2, float cp1, float cp2)
			{
				// The time curve is inverted first: for a time t, this finds the Bézier parameter
				// u whose time coordinate equals t.
				Func<float, float> inverse = BuildInverseCubicBezierOnUnitInterval(timeCp1, timeCp2);
				Func<float, float> bezier = BuildBezierOnUnitInterval(cp1, cp2);

				// The value curve is then evaluated at that u; time control points 1/3 and 2/3
				// make the inverse the identity, so the result is the value curve at t itself.
				return (t) => bezier(inverse(t));
			}

			/// <summary>
			/// Builds cubic bezier function between two values.
			/// </summary>
			/// <param name="timeCp1">The 1st bezier control point in time.</param>
			/// <param name="timeCp2">The 2nd bezier control point in time.</param>
			/// <param name="cp1">The 1st bezier control point in value.</param>
			/// <param name="cp2">The 2nd bezier control point in value.</param>
			public static Func<float, float, float, float> BuildBezier(float timeCp1, float timeCp2, float cp1, float cp2)
			{
				Func<float, float> inverse = BuildInverseCubicBezierOnUnitInterval(timeCp1, timeCp2);

				return (s, e, a) =>
				{
					// a is mapped through the time inverse, and the result is passed with the
					// start, both value control points and the end to
					// MathHelper.CubicBezierInterpolation.
					return MathHelper.CubicBezierInterpolation(s, cp1, cp2, e, inverse(a));
				};
			}

			/// <summary>
			/// Builds cubic bezier function that returns values in [0.0, 1.0].
			/// </summary>
			public static Func<float, float> BuildBezierOnUnitInterval(float cp1, float cp2)
			{
				// 3(1−t)²t·cp1 + 3(1−t)t²·cp2 + t³ expands to _a·t³ + _b·t² + _c·t, a Bézier with
				// end points 0 and 1, so t=0 gives 0 and t=1 gives 1.
				float _a = 3.0f * cp1 - 3.0f * cp2 + 1.0f;
				float _b = -6.0f * cp1 + 3.0f * cp2;
				float _c = 3.0f * cp1;

				return (t) =>
				{
					float _t2 = t * t;
					float _t3 =  _t2 * t;

					return _a * _t3 + _b * _t2 + _c * t;
				};
			}

			/// <summary>
			/// https://en.wikipedia.org/wiki/Cubic_equation
			/// Try minimize math precision errors
			/// </summary>
			public static Func<float, float> BuildInverseCubicBezierOnUnitInterval(float cp1, float cp2)
			{
				// These are the same coefficients as the value curve; the returned delegate solves
				// coef·x³ + b·x² + c·x = t for x.
				float coef = 3.0f * cp1 - 3.0f * cp2 + 1.0f;
				float b = -6.0f * cp1 + 3.0f * cp2;
				float c = 3.0f * cp1;
				float eps = 1e-5f;

				// A near-zero cubic term leaves a quadratic equation, or a linear one if b is also
				// near zero; both vanish only when cp1 = 1/3 and cp2 = 2/3, where c = 1 and so x =
				// t.
				if (Math.Abs(coef) < eps)
				{
					if (Math.Abs(b) < eps)
					{
						return (t) =>
						{
							return t;
						};
					}
					else
					{
						// The quadratic b·x² + c·x − t = 0 is solved with the plus root, x = (√(c²
						// + 4bt) − c)/(2b); at t=0 this gives 0 when c ≥ 0.
						float c2 = c * c;
						float b_4 = 4.0f * b;
						double a_inv = 1.0f / (2.0f * b);
						double ac = c / (2.0f * b);

						return (t) =>
						{
							return (float)(Math.Sqrt(c2 + b_4 * t) * a_inv - ac);
						};
					}

				}
				else
				{
					float b2 = b * b;
					float coef2 = coef * coef;
					float b3 = b2 * b;
					// Substituting x = y − b/(3·coef) removes the square term; p is the reduced
					// cubic's linear coefficient, and resC0 shifts y back to x.
					float d = 3.0f * coef * c - b2;
					float p = d / (3.0f * coef2);
					float resC0 = -b / (3.0f * coef);

					Func<float, float> invBezier;

					// With p near zero the reduced cubic becomes y³ + q = 0, so y = −∛q; q is
					// linear in t through qC1 = −1/coef, and the result is clamped to [0, 1].
					if (Math.Abs(p) < 0.001)
					{
						float qC0 = (2.0f * b3 - 9.0f * coef * b * c) / (27.0f * coef2 * coef);
						float qC1 = -1.0f / coef;

						invBezier = (t) =>
						{
							float q = qC0 + qC1 * t;

							float res = resC0 - Math.Sign(q) * (float)Math.Pow(Math.Abs(q), 1.0f / 3.0f);

							if (res < 0.0f)
							{
								return 0.0f;
							}
							else if (res > 1.0f)
							{
								return 1.0f;
							}
							else
							{
								return res;
							}
						};
					}
					else if (p > 0.0)
					{
						// With p > 0 there is one real root, −2√(p/3)·sinh(arsinh(arg)/3); the log
						// expression computes arsinh, and arg is linear in t through arcP0 and
						// arcP1.
						float resC1 = (float)(-2.0 * Math.Sqrt(p / 3.0));
						float q = (float)Math.Sqrt(3.0 / p);
						float arcP0 = -q * (9.0f * coef * b * c - 2.0f * b3) / (6.0f * coef * d);
						float arcP1 = -q * 9.0f * coef / (2.0f * d);

						invBezier = (t) =>
						{
							float arg = arcP0 + arcP1 * t;
							float res = resC1 * (float)Math.Sinh(Math.Log(arg + Math.Sqrt(arg * arg + 1.0f)) / 3.0) + resC0;

							if (res < 0.0f)
							{
								return 0.0f;
							}
							else if (res > 1.0f)
							{
								return 1.0f;
							}
							else
							{
								return res;
							}
						};
					}
					else
					{
						// With p < 0 the root is written as 2√(−p/3)·cos(arccos(arg)/3 − 2πk/3),
						// and rootNumber picks k.
						float resC1 = (float)(2.0 * Math.Sqrt(-p / 3.0));
						float q = (float)Math.Sqrt(-3.0 / p);
						float arcP0 = -q * (9.0f * coef * b * c - 2.0f * b3) / (6.0f * coef * d);
						float arcP1 = -q * 9.0f * coef / (2.0f * d);

						// all +, or all -
						// result is bad outside cp1.x .. cp2.x
						// coef2 4*coef*c 4*coef*c - 12*b2 
						float d1 = 9.0f * cp1 - 9.0f * cp2 + 3.0f;
						// d1, bb and c1 are 3·coef, 2·b and c, the coefficients of the derivative,
						// so res1 and res2 are the polynomial's turning points; p < 0 means b² >
						// 3·coef·c, so both are real.
						float bb = -12.0f * cp1 + 6.0f * cp2;
						float c1 = 3.0f * cp1;
						float delta1 = bb * bb - 4.0f * d1 * c1;
						delta1 = (float)Math.Sqrt(delta1);
						float res1 = (-bb + delta1) / (2.0f * d1);
						float res2 = (-bb - delta1) / (2.0f * d1);

						// k=1 is the default; k becomes 0 when both turning points are at or below
						// 0, and 2 when both are at or above 1.
						double rootNumber = -2.0 * Math.PI / 3.0;

						if (res1 <= 0.0f && res2 <= 0.0f)
						{
							rootNumber = 0.0;
						}
						else if (res1 >= 1.0f && res2 >= 1.0f)
						{
							rootNumber *= 2.0;
						}

						invBezier = (t) =>
						{
							float arg = arcP0 + arcP1 * t;

							float res;

							// For |arg| < 1 the trigonometric form applies; otherwise the form
							// sign(arg)·cosh(arcosh|arg|/3) is used, where the log expression
							// computes arcosh.
							if (arg < 1.0f && arg > -1.0f)
							{
								float acos = (float)Math.Acos(arg);
								float k = resC1 * (float)Math.Cos(acos / 3.0 + rootNumber) + resC0;
								res = k;
							}
							else
							{
								float acosh = (float)Math.Log(Math.Abs(arg) + Math.Sqrt(arg * arg - 1.0f)) / 3.0f;
								acosh = Math.Sign(arg) * (float)Math.Cosh(acosh);
								float k = resC1 * acosh + resC0;
								res = k;
							}

							// Unlike the other branches, a result outside [0, 1] here returns t
							// unchanged instead of being clamped.
							if (res < 0.0f)
							{
								return t;
							}
							else if (res > 1.0f)
							{
								return t;
							}
							else
							{
								return res;
							}
						};
					}

					return invBezier;
				}
			}
		}

		public static class Quint
		{
			public static Func<float, float> BuildEaseInOnUnitInterval(float a)
			{
				float _a = a;
				// The quintic version of the blend: a=1 gives r⁵, and a=0 gives r.
				return (r) => _a * Tweeners.Quint.EaseInOnUnitInterval(r) + (1.0f - _a) * r;
			}

			public static Func<float, float> BuildEaseOutOnUnitInterval(float a)
			{
				float _a = a;
				return (r) => _a * Tweeners.Quint.EaseOutOnUnitInterval(r) + (1.0f - _a) * r;
			}

			public static Func<float, float> BuildEaseInOutOnUnitInterval(float a)
			{
				float _a = a;
				return (r) => _a * Tweeners.Quint.EaseInOutOnUnitInterval(r) + (1.0f - _a) * r;
			}

			public static Func<float, float> BuildEaseOutInOnUnitInterval(float a)
			{
				float _a = a;
				return (r) => _a * Tweeners.Quint.EaseOutInOnUnitInterval(r) + (1.0f - _a) * r;
			}
		}

		public static class Quart
		{
			public static Func<float, float> BuildEaseInOnUnitInterval(float a)
			{
				float _a = a;
				// The quartic version of the blend; at a=0.5 and r=0.5 it gives 0.5·0.0625 + 0.25
				// = 0.28125.
				return (r) => _a * Tweeners.Quart.EaseInOnUnitInterval(r) + (1.0f - _a) * r;
			}

			public static Func<float, float> BuildEaseOutOnUnitInterval(float a)
			{
				float _a = a;
				return (r) => _a * Tweeners.Quart.EaseOutOnUnitInterval(r) + (1.0f - _a) * r;
			}

			public static Func<float, float> BuildEaseInOutOnUnitInterval(float a)
			{
				float _a = a;
				return (r) => _a * Tweeners.Quart.EaseInOutOnUnitInterval(r) + (1.0f - _a) * r;
			}

			public static Func<float, float> BuildEaseOutInOnUnitInterval(float a)
			{
				float _a = a;
				return (r) => _a * Tweeners.Quart.EaseOutInOnUnitInterval(r) + (1.0f - _a) * r;
			}
		}
	}	
}
