/*
 * Calls ProcessUtils.RestartScaleKey and returns true whenever that call comes back without
 * throwing.
 */
using Ride.module.setting;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.util;

namespace Ride.module.runnable.task
{
    public class RestartToledoServiceTask : BaseTask<bool>
    {

        protected override bool Go()
        {
			ProcessUtils.RestartScaleKey();
			return true;
		}

    }
}
