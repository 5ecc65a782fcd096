/*
 * A reply carrying the created Member record under result.
 */
using Ride.net.Result;
using Ride.module.member.model;


namespace Ride.net.result
{
    public class GetCreateMemberResult : BaseResult
    {
        public Member result { get; set; }
    }
}
