/*
 * Converts a weight in grams into a product's sale unit, and tells whether a unit name is a weight
 * unit.
 */
using Ride.module.order.model;
using System;

namespace Ride.util
{
    public static class ProductUtils 
    {
        /// <summary>
        /// Divides gWeight by the unit's size in grams: 1000 for kilogram names, 500 for "斤" and
        /// its 500-gram spellings, 50 for "两". Empty or any other unit, grams included, returns the
        /// value unchanged. Example: 1250 with "斤" gives 2.5, with "两" gives 25.
        /// </summary>
        public static float getWeightByUnit(float gWeight, string unit)
        {
            if (TextUtils.isEmpty(unit))
            {
                return gWeight;
            }

            if (unit.Equals("千克") || unit.Equals("公斤")
                || StringExtensions.EqualsIgnoreCase(unit, "kg"))
            {
                gWeight /= 1000;
            }
            else
            {
                // Unlike the kilogram check, these cases compare exactly, so each casing is
                // listed.
                switch (unit)
                {
                    case "斤":
                    case "500g":
                    case "500G":
                    case "500克":
                        gWeight /= 500;
                        break;
                    case "两":
                        gWeight /= 50;
                        break;
                }
            }

            return gWeight;
        }

        public static bool isUnitOfWeight(string unit)
        {
            if (TextUtils.isEmpty(unit))
            {
                return false;
            }

            // Accepts "500克" ignoring case, and getWeightByUnit divides the grams by 500 for it.
            return unit.Equals("斤") || unit.Equals("两") || unit.Equals("克") || unit.Equals("公斤")
                || unit.Equals("千克") || StringExtensions.EqualsIgnoreCase(unit, "g")
                || StringExtensions.EqualsIgnoreCase(unit, "kg") || StringExtensions.EqualsIgnoreCase(unit, "500g")
                || StringExtensions.EqualsIgnoreCase(unit, "500克");
        }
    }
}
