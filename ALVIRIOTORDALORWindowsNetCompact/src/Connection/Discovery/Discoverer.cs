using System.Collections.Generic;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Discovery
{
    /* A class that depicts discovery for a specified printer interface. */
    public interface Discoverer
    {
        /*
        * Returns flag indicating that discovery for an specified printer interface
        * is on progress.
        *  
        * @return          true if discovery is on progress, false if not.
        */
        bool IsDiscovering();

        /*
         * Start to discovery printer for an specified printer interface.
         */
        void StartDiscovery();

        /*
         * Cancel discovery process for an specified printer interface.
         */
        void CancelDiscovery();

        /*
         * Get discovered printer instances list for an specified printer interface.
         * 
         * @return          discovered printer instances list if discovery is completed, 
         *                  null if discovery is not completed.
         */
        List<DiscoveredPrinter> GetDiscoveredPrinter();
    }
}
