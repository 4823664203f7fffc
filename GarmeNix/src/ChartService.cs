/*
 * Serializable field holders: one for a price bar with open, close, high, low, volume and its time
 * in three forms, one for an order marker with price, text, color and ticket id.
 */
using System;
using System.Web;
using Newtonsoft.Json;
using RestSharp;

namespace GarmeNix
{
    [Serializable()]
    public class ChartData
    {
		public decimal open;
		public decimal close;
		public decimal high;
		public decimal low;
		public decimal volume;
		public long time;
		public DateTime datetime;
		public string datetimestring;
    }
    [Serializable()]
    public class ChartOrderData
    {
        public int action;
        public int type;
        public decimal price;
        public string text;
        public string color;
		public string ticketId;
    }
}
