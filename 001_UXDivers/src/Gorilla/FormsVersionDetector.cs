/*
 * Guesses which Xamarin.Forms versions are installed by comparing five counts taken from the Forms
 * API against a hard-coded table of known signatures. The five counts are types, properties,
 * inherited properties, methods and inherited methods. The caller supplies the counts.
 * GetFormsVersion returns the version strings of the best entry and reports through exactMatch
 * whether all five counts matched. Several releases share one signature, which is why each entry
 * carries an array of versions.
 */
namespace UXDivers.Gorilla
{
    internal static class FormsVersionDetector
    {
        /// <summary>
        /// Scans the table from the last entry to the first. The first entry found with the same
        /// type count is kept as a fallback, and any entry whose other four counts also match is
        /// returned at once. For example, counts 227, 465, 2134, 1966, 9833 match the entry listing
        /// 1.4.3.6364-pre3 exactly. A type count of 227 with other member counts falls back to the
        /// 1.5.0.6396-pre1 entry, the last row with 227 types.
        /// </summary>
        internal static string[] GetFormsVersion(int typeCount, int propertyCount, int inheritedPropertyCount, int methodCount, int inheritedMethodCount, out bool exactMatch)
        {
            FormsVersionSignature approximate = null;
            for (int i = _Signatures.Length - 1; i >= 0; i--)
            {
                var signature = _Signatures[i];

                if (signature.TypeCount == typeCount)
                {
                    // Only the first type-count hit in the backward scan is kept, so among rows
                    // with equal type counts the one nearest the end wins.
                    if (approximate == null)
                        approximate = signature;

                    if (signature.PropertyCount == propertyCount &&
                        signature.InheritedPropertyCount == inheritedPropertyCount &&
                        signature.MethodCount == methodCount &&
                        signature.InheritedMethodCount == inheritedMethodCount)
                    {
                        exactMatch = true;
                        return signature.Versions;
                    }
                }
            }

            exactMatch = false;

            // When no row shares the type count, the last row is used, so the method never returns
            // null.
            if (approximate == null)
                approximate = _Signatures[_Signatures.Length - 1];

            return approximate.Versions;
        }

        /// <summary>
        /// Each row gives the version strings followed by the type, property, inherited property,
        /// method and inherited method counts, in constructor order. Row order matters because the
        /// backward scan prefers later rows.
        /// </summary>
        private static FormsVersionSignature[] _Signatures = new FormsVersionSignature[]
        {
            new FormsVersionSignature(new string[] {"1.3.2.6316"}, 215, 434, 2085, 1820, 9393),
            new FormsVersionSignature(new string[] {"1.3.3.6323"}, 215, 435, 2085, 1822, 9393),
            new FormsVersionSignature(new string[] {"1.3.4.6332", "1.3.4.6332"}, 215, 435, 2085, 1847, 9609),
            new FormsVersionSignature(new string[] {"1.3.5.6333-pre1", "1.3.5.6335", "1.3.5.6337"}, 215, 435, 2085, 1849, 9611),
            new FormsVersionSignature(new string[] {"1.4.0.6336-pre1", "1.4.0.6340-pre2"}, 225, 461, 2089, 1946, 9670),
            new FormsVersionSignature(new string[] {"1.4.0.6341", "1.4.1.6342-pre1", "1.4.1.6347-pre2", "1.4.1.6349"}, 226, 463, 2089, 1950, 9683),
            new FormsVersionSignature(new string[] {"1.4.2.6350-pre1","1.4.2.6350-pre1","1.4.2.6353-pre2","1.4.2.6355","1.4.2.6359"}, 227, 464, 2134, 1957, 9843),
            new FormsVersionSignature(new string[] {"1.4.3.6356-pre1", "1.4.3.6358-pre2"}, 227, 465, 2134, 1959, 9831),
            new FormsVersionSignature(new string[] {"1.4.3.6364-pre3", "1.4.3.6372", "1.4.3.6374", "1.4.3.6376"}, 227, 465, 2134, 1966, 9833),
            new FormsVersionSignature(new string[] {"1.4.4.6377-pre1","1.4.4.6378-pre2","1.4.4.6379-pre3","1.4.4.6387","1.4.4.6391","1.4.4.6392"}, 227, 465, 2134, 1972, 9904),
            new FormsVersionSignature(new string[] {"1.4.4.6443", "1.4.4.6449"}, 227, 465, 2134, 1859, 9904),
            new FormsVersionSignature(new string[] {"1.5.0.6396-pre1", "1.5.0.6401-pre2", "1.5.0.6404-pre3"}, 227, 466, 2134, 1861, 9905),
            new FormsVersionSignature(new string[] {"1.5.0.6446", "1.5.0.6447"}, 226, 465, 2089, 1854, 9744),
            new FormsVersionSignature(new string[] {"1.5.1.6455-pre1", "1.5.1.6460-pre2", "1.5.1.6468", "1.5.1.6471"}, 226, 467, 2089, 1861, 9742),
            new FormsVersionSignature(new string[] {"1.5.2.6469-pre1"}, 229, 477, 2203, 1904, 10101),
            new FormsVersionSignature(new string[] {"1.5.2.6477-pre2", "1.5.2.6478-pre3", "2.0.0.6482"}, 240, 498, 2250, 1969, 10286),
            new FormsVersionSignature(new string[] {"2.0.0.6484"}, 245, 498, 2250, 1984, 10358),
            new FormsVersionSignature(new string[] {"2.0.0.6490"}, 245, 498, 2250, 1985, 10414),
            new FormsVersionSignature(new string[] {"2.0.1.6492-pre1", "2.0.1.6495", "2.0.1.6505"}, 247, 504, 2259, 1999, 10493),
            new FormsVersionSignature(new string[] {"2.1.0.6500-pre1", "2.1.0.6501-pre1", "2.1.0.6503-pre2", "2.1.0.6508-pre3"}, 260, 525, 2612, 2084, 11481),
            new FormsVersionSignature(new string[] {"2.1.0.6513-pre4"}, 260, 525, 2614, 2085, 11485),
            new FormsVersionSignature(new string[] {"2.1.0.6517-pre5", "2.1.0.6521", "2.1.0.6524", "2.1.0.6526", "2.1.0.6529"}, 260, 525, 2614, 2086, 11485),
            new FormsVersionSignature(new string[] {"2.2.0.4-pre1"}, 270, 543, 2864, 2136, 12424),
            new FormsVersionSignature(new string[] {"2.2.0.5-pre2"}, 270, 543, 2864, 2137, 12424),
            new FormsVersionSignature(new string[] {"2.2.0.18-pre3", "2.2.0.23-pre4"}, 270, 544, 2875, 2139, 12435),
            new FormsVersionSignature(new string[] {"2.2.0.31", "2.2.0.45"}, 268, 542, 2818, 2117, 12241),
            new FormsVersionSignature(new string[] {"2.3.0.49", "2.3.0.107"}, 276, 561, 2777, 2163, 12164),
            new FormsVersionSignature(new string[] {"2.3.1.114"}, 301, 613, 2761, 2342, 12142),
            new FormsVersionSignature(new string[] {"2.3.2.127"}, 302, 614, 2766, 2343, 12163),
            new FormsVersionSignature(new string[] {"2.3.3.168","2.3.3.175","2.3.3.180","2.3.3.193"}, 319, 617, 2766, 2435, 12275),
            new FormsVersionSignature(new string[] {"2.3.4.224","2.3.4.231","2.3.4.247"}, 332, 629, 2780, 2523, 12493)
        };

        /// <summary>
        /// One row of the table. All values are fixed in the constructor and exposed read-only.
        /// </summary>
        private class FormsVersionSignature
        {
            public FormsVersionSignature(string[] versions, int typeCount, int propertyCount, int inheritedPropertyCount, int methodCount, int inheritedMethodCount)
            {
                this.Versions = versions;
                this.TypeCount = typeCount;
                this.PropertyCount = propertyCount;
                this.InheritedPropertyCount = inheritedPropertyCount;
                this.MethodCount = methodCount;
                this.InheritedMethodCount = inheritedMethodCount;
            }

            public string[] Versions { get; }

            public int TypeCount { get; }

            public int PropertyCount { get; }

            public int InheritedPropertyCount { get; }

            public int MethodCount { get; }

            public int InheritedMethodCount { get; }
        }
    }
}
