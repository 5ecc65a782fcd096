/*
 * The member list is nested two levels deep as result.list.data, with int paging counts on the
 * inner MemberList. A caller must null-check result and list before reading data.
 */
using Ride.net.Result;
using System.Collections.Generic;


namespace Ride.net.result
{
    public class GetMemberListResult : BaseResult
    {
        public MemberListResult result { get; set; }
    }

    public class MemberListResult
    {
        public MemberList list { get; set; }
    }

    public class MemberList
    {
        public int current_page { get; set; }
        public int per_page { get; set; }
        public int total { get; set; }
        public int last_page { get; set; }
        public List<Ride.module.member.model.Member> data { get; set; }
    }
}
