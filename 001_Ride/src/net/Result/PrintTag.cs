/*
 * Label print template model. config describes page and label size, column and page counts, and
 * unit options. labels lists each element with its text, binding, font, colours, border, position
 * and size. Only the two holder classes and their fields are defined here; none of them carries a
 * method.
 */
using System;
using System.Collections.Generic;

namespace Ride.net.result
{
    public class PrintTagResult
    {
        public ConfigResult config { get; set; }
        public List<LabelsResult> labels { get; set; }
    }
    public class ConfigResult
    {
        public float height { get; set; }
        public float width { get; set; }
        public float pageWidth { get; set; }
        public float pageHeight { get; set; }
        public int column { get; set; }
        public int pageNum { get; set; }
        public bool isIdentical { get; set; }
        public string backgroundColor { get; set; }
        public string pro_unit_auto_jin { get; set; }
        public string pro_unit_name { get; set; }
        /// <summary>
        /// The only integer among the unit fields; the other two are strings.
        /// </summary>
        public int pro_unit_amount { get; set; }

    }
    public class LabelsResult
    {
        public string name { get; set; }
        public string type { get; set; }
        public string bind { get; set; }
        public string text { get; set; }
        public float width { get; set; }
        public float height { get; set; }
        public string backgroundColor { get; set; }
        public string color { get; set; }
        /// <summary>
        /// An integer, while fontFamily, weight and fontStyle are strings.
        /// </summary>
        public int font { get; set; }
        public string fontFamily { get; set; }
        public string align { get; set; }
        public string weight { get; set; }
        public string decoration { get; set; }
        public string fontStyle { get; set; }
        public Boolean deleteMark { get; set; }
        public Boolean border { get; set; }
        /// <summary>
        /// Position appears three ways: left and top, x and y as floats, and the integer new_left
        /// and new_top with new_width, new_height and new_angle. The model itself does not say
        /// which set a renderer uses.
        /// </summary>
        public float left { get; set; }
        public float top { get; set; }
        public String key { get; set; }
        public float x { get; set; }
        public float y { get; set; }
        public int new_left { get; set; }
        public int new_top { get; set; }
        public int new_angle { get; set; }
        public int new_width { get; set; }
        public int new_height { get; set; }

    }
}
