using GalaSoft.MvvmLight.Ioc;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Messages;

namespace ChartBuilder.Core.Utility
{
    public interface IMidiMessageNotifier
    {
        void ProcessMidiMessage(byte[] msg, int offset = 0);
    }
}
