// Stand-in for the host program's API: vectors and math expressions (not the host's code).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace ABB.Robotics.Math
{
    public struct Vector3
    {
        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "[{0}, {1}, {2}]", X, Y, Z);
    }

    /// <summary>
    /// Arithmetic with + - * / % and parentheses over numbers and names; System.Data's expression
    /// engine computes it once each name is replaced by its value.
    /// </summary>
    public class MathExpression
    {
        static readonly Regex _name = new Regex(@"(?<![\w.])[^\W\d]\w*");
        readonly string _text;

        public MathExpression(string text) => _text = text ?? string.Empty;

        public bool IsValid
        {
            get
            {
                try
                {
                    Evaluate(name => 1);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public static IEnumerable<string> GetAllowedOperators() => new[] { "+", "-", "*", "/", "%" };

        internal IEnumerable<string> Identifiers => _name.Matches(_text).Cast<Match>().Select(m => m.Value).Distinct();

        internal double Evaluate(Func<string, double> value)
        {
            string text = _name.Replace(_text, m => "(" + value(m.Value).ToString("R", CultureInfo.InvariantCulture) + ")");
            return Convert.ToDouble(new DataTable().Compute(text, null), CultureInfo.InvariantCulture);
        }
    }
}
