/*
 * Holds a plot title and its line series. The constructor starts Series as an empty list.
 */
using AdonisUI;
using System.Collections.Generic;

namespace CalistoView
{
    public class PlotModel
    {
        public PlotModel()
        {
            Series = new List<IDLineSeries>();
        }

        public string Title { get; set; }
        public List<IDLineSeries> Series { get; set; }
    }
}
