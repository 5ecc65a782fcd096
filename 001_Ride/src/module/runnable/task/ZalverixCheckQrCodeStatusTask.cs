/*
 * Counts mTryCount from 0 up to MAX_TRY_COUNT with no other work in the loop, then returns 0.
 */
namespace Ride.module.runnable.task
{
    public class ZalverixCheckQrCodeStatusTask : BaseTask<int>
    {
        private int mTryCount;
        private readonly int MAX_TRY_COUNT = 10000;

        public ZalverixCheckQrCodeStatusTask()
        {
        }

        protected override int Go()
        {
            mTryCount = 0;
            while (mTryCount < MAX_TRY_COUNT)
            {
                mTryCount++;
            }

            return 0;
        }

    }
}
