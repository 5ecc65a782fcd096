/*
 * Sends one health-check POST to each of three hosts built by DomainUtils, one after another. Each
 * call has its own try block, so a failure is written out and the next host is still checked. The
 * task returns 0 regardless.
 */
using System;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.net.util;
using Ride.util;

namespace Ride.module.runnable.task
{
    public class SwitchHealthHostTask : BaseTask<int>
    {

        protected override int Go()
        {
            try
            {
                // Failures of this first check go only to the console, not to LogHelper.
                CheckPost(DomainUtils.wwj("/FastApi/healthCheck"));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            try
            {
                CheckPost(DomainUtils.tp5("/CashApi/healthCheck"));
            }
            catch (Exception e)
            {
                LogHelper.Warn(e, "tp5 域名健康检查失败");
                Console.WriteLine(e);
            }

            try
            {
                CheckPost(DomainUtils.lorsalia("/Client/Pos/healthCheck"));
            }
            catch (Exception e)
            {
                LogHelper.Warn(e, "lorsalia 域名健康检查失败");
                Console.WriteLine(e);
            }
            return 0;
        }

        private void CheckPost(string url)
        {
            HttpRequester.PostSync<object>(url, null, 1);
        }

    }
}
