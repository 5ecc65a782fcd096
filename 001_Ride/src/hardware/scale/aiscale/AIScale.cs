/*
 * Declares the AI scale contract: init and close with a force flag, init-result and activation
 * checks, and activation with store number and license. It also covers image matching from a
 * stability flag and weight, learning from an order item, and clearing, exporting and importing
 * learning data. AIScaleListener receives float weights.
 */
using Ride.module.product.model;
using Ride.net.sfresult;

namespace Ride.hardware.scale.aiscale
{
    public interface AI
    {
        void init(bool force);

        void close(bool force);

        /**
         * 烤机是否成功
         **/
        bool InitResult();

        /**
         * 图像识别
         **/
        ReturnProMessage aiMatch(bool stable, float weight);

        /**
         * 深度学习
         **/
        void aiLearn(string requestId, module.order.model.OrderPro pro);

        /**
         * 开通RE
         **/
        SfResult active(string storeNo, string license);

        /**
         * 开通RE是否成功
         **/
        bool isActive();

        /**
         * 清除学习数据
         **/
        bool CleatLearningData();
        bool CleatLearningDataByCode(string code);

        /**
         * 导出学习数据
         **/
        ReturnEduceMessage EduceLearningData();

        /**
         * 导入学习数据
         **/
        string ImportLearningData(string url);

        string releaseRegister();
    }

    public interface AIScaleListener
    {
        void GetWeight(float weight);
    }
}
