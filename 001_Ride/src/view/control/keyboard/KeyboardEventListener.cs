/*
 * Numeric keypad callbacks: a digit passed as a string, dot, backspace, function button and
 * confirm.
 */
namespace Ride.view.control.keyboard
{
    public interface KeyboardEventListener
    {
        void OnClickNum(string num);
        void OnClickDot();
        void OnClickBackspace();
        void OnClickFunctionButton();
        void OnClickConfirm();
    }
}
