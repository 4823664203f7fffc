/*
 * Holds one numeric pair, an index and a value, both set once by the constructor.
 */
using System;

namespace GarmeNix.Responses
{
    public class Model
    {
        public double Index { get; set; }
        public double Value { get; set; }
        public Model(double xIndex, double yValue)
        {
            Index = xIndex;
            Value = yValue;

        }
    }
}
