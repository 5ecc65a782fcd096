/*
 * Wraps a single name string, set by the constructor and still changeable through its public
 * setter.
 */
using System;


namespace Ride.module
{
    public class SideMenuDataSoure
    {
        public string name { get; set; }
        
        public SideMenuDataSoure(String name)
        {
            this.name = name;
        }
    }
    
}
