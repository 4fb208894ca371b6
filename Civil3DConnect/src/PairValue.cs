/*
 * Holds two string key-value pairs side by side in one value type.
 */
using System.Collections.Generic;

namespace Civil3DConnect
{
    public struct PairValue
    {
        public KeyValuePair<string, string> p1;
        public KeyValuePair<string, string> p2;
    }
}
