/*
 * Serializable holder of symbol search fields; symbol and full_name start null.
 */
using System;

namespace GarmeNix
{
    [Serializable]
    class SymbolSearchData
    {
        public string symbol, full_name, description = "", exchange = "", ticker = "", type = "";
    }
}
