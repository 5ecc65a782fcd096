/*
 * Routes AI scale work (activation, learning-data export, import and clearing, learning, matching
 * and unbinding) to one vendor implementation of AI, picked by the global AI scale type setting. A
 * lazily created singleton holds that implementation, and each public method forwards to it. Init
 * and Closed first check InitResult, so a start or close runs only when the vendor reports the
 * opposite state. ReleaseRegister also turns the vendor's reply string into a toast.
 */
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.setting;
using Ride.util;
using Ride.view;
using Ride.hardware.scale.aiscale.blsai;
using Ride.hardware.scale.aiscale.czlAi;
using Ride.hardware.scale.aiscale.sfai;
using Ride.hardware.scale.aiscale.sqnai;
using Ride.net.sfresult;

namespace Ride.hardware.scale.aiscale;

public class AIScaleManager
{
    /// <summary>
    /// The first call builds the instance and runs the vendor choice; later calls return that same
    /// instance.
    /// </summary>
    public static AIScaleManager Get()
    {
        return mInstance ?? (mInstance = new AIScaleManager());
    }

    private static AIScaleManager mInstance;
    private AI ai;

    private AIScaleManager()
    {
        var aiScaleType = GlobalSetting.Get().AiSetting.AIScaleType;
        // The vendor is fixed when the instance is created; changing the setting later has no
        // effect until restart. An unlisted name leaves ai null and later calls throw; the cashier
        // window then counts the AI as not initialised and makes no further calls.
        ai = aiScaleType switch
        {
            "佰伦斯" => new BlsAi(),
            "食方" or "客无忧AI1.0" => new SFAI(),
            "创智链" or "客无忧AI2.0" => new CzlAi(),
            "小象/三青鸟" or "客无忧AI3.0" => new SQNAI(),
            _ => ai
        };
    }

    public void Init()
    {
        // SQNAI's InitResult always returns false, so with that vendor every Init call enqueues
        // another start attempt.
        if (!ai.InitResult())
        {
            ai.init(false);
        }
    }

    public void Closed()
    {
        if (ai.InitResult())
        {
            ai.close(false);
        }
    }

    public SfResult AIActive(string storeNo, string license)
    {
        return ai.active(storeNo, license);
    }

    public bool IsAIActive()
    {
        return ai.isActive();
    }

    public ReturnEduceMessage EduceLearningData()
    {
        return ai.EduceLearningData();
    }

    public string ImportLearningData(string url)
    {
        return ai.ImportLearningData(url);
    }

    public bool CleatLearningData()
    {
        return ai.CleatLearningData();
    }

    public bool CleatLearningDataByCode(string code)
    {
        return ai.CleatLearningDataByCode(code);
    }

    public void ReleaseRegister()
    {
        var registerMess = ai.releaseRegister();
        // Both the English and the Chinese success word count as success. Any other reply,
        // including SQNAI's empty string, shows the warning with that text.
        if (registerMess.EqualsAnyOne("Success", "成功"))
        {
            Toast.Success("解除绑定成功", 2);
        }
        else
        {
            Toast.Waring($"解绑失败：{registerMess}", 2);
        }
    }

    public void AILearn(string requestId, OrderPro pro)
    {
        ai.aiLearn(requestId, pro);
    }

    public ReturnProMessage AiMatch(bool stable, float weight)
    {
        return ai.aiMatch(stable, weight);
    }
}
