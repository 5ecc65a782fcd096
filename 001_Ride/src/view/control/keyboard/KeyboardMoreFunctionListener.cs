/*
 * Variant keypad callbacks: digits, dot and confirm as in the basic keypad, plus a lower-left key
 * and three numbered function buttons.
 */
namespace Ride.view.control.keyboard
{
    public interface KeyboardMoreFunctionListener
    {
        //物理键盘输入
        void OnClickNum(string num);

        //物理键盘输入
        void OnClickDot();

        //左下角 更多键
        void OnClickLeftLowerFn();

        void OnClickFristFunctionButton();

        void OnClickSecondFunctionButton();

        void OnClicktTirdlyFunctionButton();

        void OnClickConfirm();
    }
}
