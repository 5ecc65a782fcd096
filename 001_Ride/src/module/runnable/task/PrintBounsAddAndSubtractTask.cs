/*
 * Prints a member bonus adjustment ticket. The member, remark and bonus text are formatted into
 * ticket text and printed by a PrintTicketByFormatTextTask that runs synchronously.
 */
using Ride.hardware.printer;
using Ride.module.member.model;
using Ride.module.runnable.task.result;
using Ride.util;

namespace Ride.module.runnable.task
{
    public class PrintBounsAddAndSubtractTask : BaseTask<PrintTaskResult>
    {
        public Member _Member;
        public string _Bouns;
        public string _Remark;

        protected override PrintTaskResult Go()
        {
            // The public fields must be set before running. A null member or an empty bonus gives
            // a null result.
            if (_Member == null || _Bouns.IsEmpty()) return null;
           
            var formatStr = TicketFormat.BounsAddAndSubtracFormat(_Member, _Remark, _Bouns);
            return new PrintTicketByFormatTextTask(formatStr).Exec().Data;
        }
    }
}
