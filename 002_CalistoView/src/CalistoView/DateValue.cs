/*
 * Holds one numeric value together with the date and time it belongs to.
 */
using System;

namespace CalistoView
{
    public class DateValue
    {
        public DateTime Date { get; set; }
        public double Value { get; set; }
    }
}
