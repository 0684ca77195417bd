/*
 * Action codes for changing an event object's state: pulse, reset or set.
 */
namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util.Port
{
    internal enum EventFlags : int
    {
        EVENT_PULSE = 1,
        EVENT_RESET = 2,
        EVENT_SET = 3
    }//end EventFlags

}
