/*
 * Models a member search reply that may put matching members under list or result.
 */
using Ride.module.member.model;
using Ride.net.Result;
using System.Collections.Generic;

namespace Ride.net.result
{
    public class SearchMemberResult : BaseResult
    {
        public List<Member> list { get; set; }
        public List<Member> result { get; set; }
    }
}
