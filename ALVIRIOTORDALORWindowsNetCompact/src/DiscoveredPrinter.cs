/*
 * Holds what discovery reported about one printer: a model name, connection interface, address,
 * MAC address and serial number, all set once by the constructor and never changed. The getters
 * filter by interface. The shared address field reads as a Bluetooth address only for PRN_IF_BT
 * and as an IP address only for PRN_IF_TCP, and MAC and serial number are given only for TCP;
 * every other case returns an empty string. Equals and GetHashCode compare instances by field
 * value, so they can serve in hashed collections.
 */
using System;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter
{
    public class DiscoveredPrinter
    {
        String _deviceName;
        PrinterInterface _printerInterface;
        /// <summary>
        /// One field serves both transports: it holds a Bluetooth or an IP address, depending on
        /// _printerInterface.
        /// </summary>
        String _printerAddress;
        String _macAddress;
        String _serialNumber;

        public DiscoveredPrinter(String deviceName, PrinterInterface printerInterface,
            String printerAddress, String macAddress, String serialNumber)
        {
            _deviceName = deviceName;
            _printerInterface = printerInterface;
            _printerAddress = printerAddress;
            _macAddress = macAddress;
            _serialNumber = serialNumber;
        }

        public String GetPrinterModel()
        {
            // A null model name comes back as an empty string, so this getter never returns null.
            return _deviceName != null ? _deviceName : "";
        }
        
        public String GetBluetoothAddress()
        {
            // Any non-Bluetooth printer gets "" even though _printerAddress is set; a Bluetooth
            // printer built with a null address still returns null.
            if (_printerInterface != PrinterInterface.PRN_IF_BT)
            {
                return "";
            }
            return _printerAddress;
        }
        
        public String GetIpAddress()
        {
            if (_printerInterface != PrinterInterface.PRN_IF_TCP)
            {
                return "";
            }
            return _printerAddress;
        }
        
        public String GetMacAddress()
        {
            // The MAC address, like the serial number below, is exposed only for TCP printers.
            if (_printerInterface != PrinterInterface.PRN_IF_TCP) {
                return "";
            }
            return _macAddress;
        }

        public String GetSerialNumber()
        {
            if (_printerInterface != PrinterInterface.PRN_IF_TCP)
            {
                return "";
            }
            return _serialNumber;
        }

        public override bool Equals(object obj)
        {
            // Reference equality skips all field comparisons.
            if (obj == this)
            {
                return true;
            }

            bool retEquals = true;
            DiscoveredPrinter cmpObj = obj as DiscoveredPrinter;
            if (cmpObj == null)
            {
                return false;
            }
            // Two null names count as equal, a null against a non-null name differs, and otherwise
            // the strings compare by value; the MAC and serial number blocks below repeat this
            // pattern.
            if ((_deviceName != null) || (cmpObj._deviceName != null))
            {
                if ((_deviceName == null) && (cmpObj._deviceName != null))
                {
                    retEquals = false;
                }
                else if ((_deviceName != null) && (cmpObj._deviceName == null))
                {
                    retEquals = false;
                }
                else
                {
                    if (!_deviceName.Equals(cmpObj._deviceName))
                    {
                        retEquals = false;
                    }
                }
            }

            if (_printerInterface != cmpObj._printerInterface)
            {
                retEquals = false;
            }

            if (!_printerAddress.Equals(cmpObj._printerAddress))
            {
                retEquals = false;
            }

            if ((_macAddress != null) || (cmpObj._macAddress != null))
            {
                if ((_macAddress == null) && (cmpObj._macAddress != null))
                {
                    retEquals = false;
                }
                else if ((_macAddress != null) && (cmpObj._macAddress == null))
                {
                    retEquals = false;
                }
                else
                {
                    if (!_macAddress.Equals(cmpObj._macAddress))
                    {
                        retEquals = false;
                    }
                }
            }

            if ((_serialNumber != null) || (cmpObj._serialNumber != null))
            {
                if ((_serialNumber == null) && (cmpObj._serialNumber != null))
                {
                    retEquals = false;
                }
                else if ((_serialNumber != null) && (cmpObj._serialNumber == null))
                {
                    retEquals = false;
                }
                else
                {
                    if (!_serialNumber.Equals(cmpObj._serialNumber))
                    {
                        retEquals = false;
                    }
                }
            }

            // Every check runs even after a mismatch, and retEquals only ever moves from true to
            // false, so the result is the AND of all field comparisons.
            return retEquals;
        }
        
        public override int GetHashCode()
        {
            // Delegates to hashCode, so both method names give the same value.
            return hashCode();
        }

        public int hashCode() {
            // Folds the fields with the multiply-by-31 pattern, with a null string counting as 0.
            // The serial number is left out, and equal objects still hash equal because Equals
            // compares every field used here.
            int retHash = (_deviceName == null ? 0 : _deviceName.GetHashCode());
            retHash *= 31;
            retHash += _printerInterface.GetHashCode();
            retHash *= 31;
            retHash += _printerAddress.GetHashCode();
            retHash *= 31;
            retHash += (_macAddress == null ? 0 : _macAddress.GetHashCode());
            return retHash;
        }

    }
}
