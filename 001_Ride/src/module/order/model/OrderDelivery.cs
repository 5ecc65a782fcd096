/*
 * Holds one delivery-side order as text fields and derives yes/no flags from its status, type and
 * delivery_type labels for display. Each flag compares one field with one fixed label. The mall
 * self-pickup and mall delivery checks first require the mall order type and only then read
 * delivery_type. The UI-prefixed and capitalized properties forward to the matching methods so
 * views can bind to them.
 */
using System;
using Ride.util;

namespace Ride.module.order.model
{
    public class OrderDelivery
    {
        public String id { get; set; }
   
        public String no { get; set;}
       
        public String type { get; set; }
  
        public String price { get; set; }
        
        public String original_price { get; set; }
       
        public String status { get; set; }
       
        public String tel { get; set; }
      
        public String day_serial_num { get; set; }
       
        public String create_time { get; set;}
        
        public String order_type { get; set; }
       
        public string service_time { get; set; }
        public String code { get; set; }
     
        public String delivery_type { get; set; }
        /// <summary>
        /// Each status flag matches one exact label, so at most one is true for a given status.
        /// Status has to be non-null before any of them is read.
        /// </summary>
        public bool isWaitSure
        {
            get { return status.Equals("待确认"); }
        }
        public bool isMaking
        {
            get { return status.Equals("制作中"); }
        }
        public bool isWaitPickUp
        {
            get { return status.Equals("待提货"); }
        }
        public bool isDistributing
        {
            get { return status.Equals("配送中"); }
        }
        public bool isAfterSale
        {
            get { return status.Equals("待售后"); }
        }
        /// <summary>
        /// Property form of isInStoreOrder so bindings can read it.
        /// </summary>
        public bool IsInStoreOrder
        {
            get { return isInStoreOrder(); }
        }
        /// <summary>
        /// The type checks test for an empty type first, so a missing type gives false instead of
        /// failing.
        /// </summary>
        public bool isInStoreOrder()
        {
            if (!TextUtils.isEmpty(type) && type.Equals("店内订单"))
                return true;
            return false;
        }
        public bool isOutsideOrder()
        {
            if (!TextUtils.isEmpty(type) && type.Equals("外送订单"))
                return true;
            return false;
        }
        public bool isThirdPartyOrder()
        {
            if (!TextUtils.isEmpty(type) && type.Equals("第三方订单"))
                return true;
            return false;
        }
        public bool isMallOrder()
        {
            if (!TextUtils.isEmpty(type) && type.Equals("线上商城订单"))
                return true;
            return false;
        }
        /// <summary>
        /// These two properties forward to the mall pickup and delivery checks for bindings.
        /// </summary>
        public bool UIIsMallSelfPickupOrder
        {
            get { return isMallSelfPickupOrder(); }
        }
        public bool UIIsMallDeliveryOrder
        {
            get { return isMallDeliveryOrder(); }
        }
        /// <summary>
        /// delivery_type is read only after the mall check passes, so non-mall orders never touch
        /// it; for mall orders it must be non-null.
        /// </summary>
        public bool isMallSelfPickupOrder()
        {
            if (!isMallOrder())
            {
                return false;
            }
            if (delivery_type.Equals("自提"))
            {
                return true;
            }
            return false;
        }
        public bool isMallDeliveryOrder()
        {
            if (!isMallOrder())
            {
                return false;
            }
            if (delivery_type.Equals("外送"))
            {
                return true;
            }
            return false;
        }
    }
}
