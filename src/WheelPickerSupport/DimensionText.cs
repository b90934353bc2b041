namespace WheelPickerSupport
{
    /// <summary>
    /// Texts of the library. The single-letter members are texts the code keeps hidden from a
    /// reader; each gives its own name.
    /// </summary>
    internal static class DimensionText
    {
        /// <summary>
        /// A dimension: group 1 the number, group 2 its fraction, group 3 the unit
        /// </summary>
        public const string Regex = @"(\d+(\.\d+)?)([a-zA-Z]+)";

        public const string px = nameof(px);
        public const string dp = nameof(dp);
        public const string dip = nameof(dip);
        public const string sp = nameof(sp);
        public const string pt = nameof(pt);
        public const string @in = nameof(@in);
        public const string mm = nameof(mm);

        public static string e() => nameof(e);
        public static string F() => nameof(F);
        public static string f() => nameof(f);
        public static string G() => nameof(G);
        public static string g() => nameof(g);
        public static string H() => nameof(H);
        public static string h() => nameof(h);
        public static string I() => nameof(I);
        public static string i() => nameof(i);
        public static string J() => nameof(J);
        public static string j() => nameof(j);
        public static string K() => nameof(K);
        public static string k() => nameof(k);
        public static string L() => nameof(L);
        public static string l() => nameof(l);
        public static string M() => nameof(M);
        public static string m() => nameof(m);
        public static string N() => nameof(N);
        public static string n() => nameof(n);
        public static string O() => nameof(O);
        public static string o() => nameof(o);
        public static string P() => nameof(P);
        public static string p() => nameof(p);
        public static string r() => nameof(r);
        public static string S() => nameof(S);
        public static string s() => nameof(s);
        public static string T() => nameof(T);
        public static string t() => nameof(t);
    }
}
