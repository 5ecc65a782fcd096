/*
 * Declares a scale device contract with lifecycle, tare, zero and weight-hold calls. Readings
 * reach a ScaleWeighListener as float weights, plus a signal for floating values.
 */
namespace Ride.hardware.scale
{
    public interface Scale
    {
        void open();

        void openCashBox();

        void close();

        void reset();

        void destroy();

        void pause();

        void @continue();

        void setListener(ScaleWeighListener listener);

        void tare();

        void zero();

        bool isWeighKeep();

        void resetWeighKeep();

        bool isRunning();
    }

    public interface ScaleWeighListener
    {
        void OnGet(float gWeight);

        void OnKeep(float weight);

        void OnFloating();
    }
}
