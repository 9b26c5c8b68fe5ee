using System.Collections.Generic;

namespace VelneTo
{
    public delegate bool Comparator(object a, object b);

    public static class ComparatorsOp
    {
        /// <summary>
        /// Keys are the operator symbols; each maps to a function over boxed values.
        /// </summary>
        public static readonly Dictionary<string, Comparator> comparators = new Dictionary<string, Comparator>() {
            { ">=", SuperiorOrEqual },
            { "<=", InferiorOrEqual },
            { "!=", Different },
            { "<", Inferior },
            { ">", Superior },
            { "=", Equality },
        };


        //WARN. Actually not good because int are boxed.
        //As it stands, record of attributesheet will store int attributes that will actually be boxed int instances.
        //Quite bad because this way, the contract specifies explicitly the type.
        //Better stay lax on typing, and send only lax type?
        static Comparator equal = (a, b) => a.Equals(b);

        /// <summary>
        /// Equals on boxed values also checks the type, so a boxed int 1 is not equal to a boxed
        /// float 1.
        /// </summary>
        public static bool Equality(object a, object b)
        {
            return a.Equals(b);
        }

        /// <summary>
        /// Ints are widened to float before comparing; any other non-float type throws on the cast,
        /// and a null a throws.
        /// </summary>
        public static bool SuperiorOrEqual(object a, object b)
        {
            if (a is int) a = (float)(int)a;
            if (b is int) b = (float)(int)b;
            return (float)a >= (float)b;
        }

        public static bool InferiorOrEqual(object a, object b)
        {
            if (a is int) a = (float)(int)a;
            if (b is int) b = (float)(int)b;
            return (float)a <= (float)b;
        }

        public static bool Superior(object a, object b)
        {
            if (a is int) a = (float)(int)a;
            if (b is int) b = (float)(int)b;
            return (float)a > (float)b;
        }

        public static bool Inferior(object a, object b)
        {
            if (a is int) a = (float)(int)a;
            if (b is int) b = (float)(int)b;
            return (float)a < (float)b;
        }

        public static bool Different(object a, object b)
        {
            return !a.Equals(b);
        }
    }
}
