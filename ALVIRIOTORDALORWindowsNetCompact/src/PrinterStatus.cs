/*
 * Holds one decoded status snapshot of a printer. A snapshot is either parsed from an eight-byte
 * status block or copied from an earlier snapshot with a new online flag. The static parsers check
 * the block's framing with isPrinterStatus, map selected bits of each byte into a
 * PrinterStatusBuilder, and build a PrinterStatus whose hash is computed once in its constructor.
 * The getters expose the flags. Two of them consult a PrinterBase registered through
 * setPrinterBase, which all instances share, and throw when that printer reports the flag as
 * unsupported.
 */
using System;
using mobileprinter.Mobileprinter;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter
{
    public class PrinterStatus
    {
        /// <summary>
        /// Mutable collector for every field. Each setter returns the builder for chaining, and
        /// build copies the current values into a new PrinterStatus, so one builder can produce
        /// several snapshots.
        /// </summary>
        public class PrinterStatusBuilder
        {
            public String _clientAddress;
            public bool _errVoltage = false;
            public bool _errHardware = false;
            public bool _errHeadTemperature = false;
            public bool _errOutOfPaper = false;
            public bool _errMarkPaperJam = false;
            public bool _errCoverOpen = false;
            public bool _errBattery = false;
            public bool _stateFeedSwitch = false;
            public bool _statePaperFeed = false;
            public bool _stateReturnWaiting = false;
            public bool _stateFlashMemoryRewriting = false;
            /// <summary>
            /// Defaults are battery level 3 and offline true; they apply to any field a caller
            /// never sets.
            /// </summary>
            public int _stateBattery = 3;
            public bool _stateOffline = true;

            public PrinterStatusBuilder(String address)
            {
                _clientAddress = address;
            }
            public PrinterStatus.PrinterStatusBuilder errVoltage(bool val)
            {
                _errVoltage = val;
                return this;
            }
            public PrinterStatus.PrinterStatusBuilder errHardware(bool val)
            {
                _errHardware = val;
                return this;
            }
            public PrinterStatus.PrinterStatusBuilder errHeadTemperature(bool val)
            {
                _errHeadTemperature = val;
                return this;
            }
            public PrinterStatus.PrinterStatusBuilder errOutOfPaper(bool val)
            {
                _errOutOfPaper = val;
                return this;
            }
            public PrinterStatus.PrinterStatusBuilder errMarkPaperJam(bool val)
            {
                _errMarkPaperJam = val;
                return this;
            }
            public PrinterStatus.PrinterStatusBuilder errCoverOpen(bool val)
            {
                _errCoverOpen = val;
                return this;
            }
            public PrinterStatus.PrinterStatusBuilder errBattery(bool val)
            {
                _errBattery = val;
                return this;
            }
            public PrinterStatus.PrinterStatusBuilder stateFeedSwitch(bool val)
            {
                _stateFeedSwitch = val;
                return this;
            }
            public PrinterStatus.PrinterStatusBuilder statePaperFeed(bool val)
            {
                _statePaperFeed = val;
                return this;
            }
            public PrinterStatus.PrinterStatusBuilder stateReturnWaiting(bool val)
            {
                _stateReturnWaiting = val;
                return this;
            }
            public PrinterStatus.PrinterStatusBuilder stateFlashMemoryRewriting(bool val)
            {
                _stateFlashMemoryRewriting = val;
                return this;
            }
            public PrinterStatus.PrinterStatusBuilder stateBattery(int val)
            {
                _stateBattery = val;
                return this;
            }
            public PrinterStatus.PrinterStatusBuilder stateOffline(bool val)
            {
                _stateOffline = val;
                return this;
            }

            public PrinterStatus build()
            {
                return new PrinterStatus(this);
            }
        }

        /// <summary>
        /// parsePrinterStatus accepts a block only when its length is exactly this count.
        /// </summary>
        public const int ASBINFO_SIZE = 8;
        public const char ASBINFO_FIRST_IDENTIFIER = 'À';
        private static string TAG = typeof(PrinterStatus).Name;
        /// <summary>
        /// Shared by all instances; while it is null, the mark-paper-jam and cover-open getters
        /// never throw.
        /// </summary>
        private static mobileprinter.Mobileprinter.PrinterBase mPrinter = null;

        public String clientAddress;

        private bool errVoltage = false;
        private bool errHardware = false;
        private bool errHeadTemperature = false;
        private bool errOutOfPaper = false;
        private bool errMarkPaperJam = false;
        private bool errCoverOpen = false;
        private bool errBattery = false;
        private bool stateFeedSwitch = false;
        private bool statePaperFeed = false;
        private bool stateReturnWaiting = false;
        private bool stateFlashMemoryRewriting = false;
        private int stateBattery = 3;
        private bool stateOffline = true;

        private int hashCode;

        public static void setPrinterBase(mobileprinter.Mobileprinter.PrinterBase printer)
        {
            mPrinter = printer;
        }

        /// <summary>
        /// Reachable only through PrinterStatusBuilder.build; the fields are not changed
        /// afterwards, which keeps the cached hash matching them.
        /// </summary>
        private PrinterStatus(PrinterStatus.PrinterStatusBuilder builder)
        {
            clientAddress = builder._clientAddress;
            errVoltage = builder._errVoltage;
            errHardware = builder._errHardware;
            errHeadTemperature = builder._errHeadTemperature;
            errOutOfPaper = builder._errOutOfPaper;
            errMarkPaperJam = builder._errMarkPaperJam;
            errCoverOpen = builder._errCoverOpen;
            errBattery = builder._errBattery;
            stateFeedSwitch = builder._stateFeedSwitch;
            statePaperFeed = builder._statePaperFeed;
            stateReturnWaiting = builder._stateReturnWaiting;
            stateFlashMemoryRewriting = builder._stateFlashMemoryRewriting;
            stateBattery = builder._stateBattery;
            stateOffline = builder._stateOffline;
			
            // Computed last, after all fields are copied. A null address makes calculateHash throw
            // here, so the builder needs a non-null address.
            hashCode = calculateHash();
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The label text is fixed; the jam value appears under getErrMarkPaperJame and the
            // offline value under errOffline.
            sb.Append("errVoltage = " + errVoltage + ",")
                .Append("errHardware = " + errHardware + ",")
                .Append("errHeadTemperature = " + errHeadTemperature + ",")
                .Append("errOutOfPaper = " + errOutOfPaper + ",")
                .Append("getErrMarkPaperJame = " + errMarkPaperJam + ",")
                .Append("errCoverOpen = " + errCoverOpen + ",")
                .Append("errBattery = " + errBattery + ",")
                .Append("stateFeedSwitch = " + stateFeedSwitch + ",")
                .Append("statePaperFeed = " + statePaperFeed + ",")
                .Append("stateReturnWaiting = " + stateReturnWaiting + ",")
                .Append("stateFlashMemoryRewriting = " + stateFlashMemoryRewriting + ",")
                .Append("stateBattery = " + stateBattery + ",")
                .Append("errOffline = " + stateOffline);
            return sb.ToString();
        }

        /// <summary>
        /// Returns the value cached at construction instead of recomputing it.
        /// </summary>
        public int HashCode()
        {
            return hashCode;
        }

        public override Boolean Equals(Object obj)
        {
            // The same reference short-circuits to true; a null or non-PrinterStatus argument
            // becomes null through the as cast and yields false.
            if (obj == this)
                return true;
            PrinterStatus status = obj as PrinterStatus;
            if (status == null)
                return false;
            // Compares the address and all thirteen flags and levels; the address uses string
            // Equals, so its case matters.
            return this.clientAddress.Equals(status.clientAddress) &&
                errVoltage == status.errVoltage &&
                errHardware == status.errHardware &&
                errHeadTemperature == status.errHeadTemperature &&
                errOutOfPaper == status.errOutOfPaper &&
                errMarkPaperJam == status.errMarkPaperJam &&
                errCoverOpen == status.errCoverOpen &&
                errBattery == status.errBattery &&
                stateFeedSwitch == status.stateFeedSwitch &&
                statePaperFeed == status.statePaperFeed &&
                stateReturnWaiting == status.stateReturnWaiting &&
                stateFlashMemoryRewriting == status.stateFlashMemoryRewriting &&
                stateBattery == status.stateBattery &&
                stateOffline == status.stateOffline;
        }

        /// <summary>
        /// This override returns one value for every instance; the field-based hash is exposed
        /// separately through HashCode.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        private int calculateHash()
        {
            // Folds each field into the running value with a multiplier of 31, booleans as 1 or 0.
            // For example, address hash h with errVoltage true gives 31*h + 1 after the first
            // step, and each later field multiplies by 31 again. Overflow wraps silently under the
            // default unchecked int arithmetic.
            int result = this.clientAddress.GetHashCode();
            result = 31 * result + (errVoltage ? 1 : 0);
            result = 31 * result + (errHardware ? 1 : 0);
            result = 31 * result + (errHeadTemperature ? 1 : 0);
            result = 31 * result + (errOutOfPaper ? 1 : 0);
            result = 31 * result + (errMarkPaperJam ? 1 : 0);
            result = 31 * result + (errCoverOpen ? 1 : 0);
            result = 31 * result + (errBattery ? 1 : 0);
            result = 31 * result + (stateFeedSwitch ? 1 : 0);
            result = 31 * result + (statePaperFeed ? 1 : 0);
            result = 31 * result + (stateReturnWaiting ? 1 : 0);
            result = 31 * result + (stateFlashMemoryRewriting ? 1 : 0);
            // The battery level enters as its integer value, not as 1 or 0.
            result = 31 * result + stateBattery;
            result = 31 * result + (stateOffline ? 1 : 0);
            return result;
        }

        public static PrinterStatus parsePrinterStatus(String address, byte[] data, int start, int length)
        {

            // Treats the block as coming from an online printer, so stateOffline ends false.
            return parsePrinterStatus(address, data, start, length, true);
        }

        public static PrinterStatus parsePrinterStatus(String address, byte[] data, int start, int length, bool online)
        {
            // The length check comes before the framing check, so a wrong length logs a debug
            // message, while a bad frame returns null without logging.
            if (length != ASBINFO_SIZE) {
                Utility.Logging.d(TAG, address, ("invalid length size: " + length));
                return null;
            }

            if (!isPrinterStatus(data, start, length)) {
                return null;
            }

            PrinterStatus.PrinterStatusBuilder builder = new PrinterStatus.PrinterStatusBuilder(address);

            // Indices past the array's end wrap to its start through the modulo, so a block may
            // begin near the end of a circular buffer. For example, a 10-byte array with start 6
            // reads bytes 6 to 9, then 0 to 3.
            for (int i = start; i < start + length; ++i) {
                byte d = (byte)(data[i % data.Length] & 0xff);

                // The switch is keyed by the position within the block, 0 to 7, not by the array
                // index.
                switch (i - start) {
                    case 0:
                        // For example, a first byte of 0xC5 sets bits 0x01 and 0x04, so errVoltage
                        // and errHeadTemperature become true and errHardware stays false.
                        builder.errVoltage(parseBoolean(d & 0x01));
                        builder.errHardware(parseBoolean(d & 0x02));
                        builder.errHeadTemperature(parseBoolean(d & 0x04));
                        break;
                    case 1:
                        builder.errOutOfPaper(parseBoolean(d & 0x01));
                        // Bit 0x02 of this byte is not read.
                        builder.errMarkPaperJam(parseBoolean(d & 0x04));
                        builder.errCoverOpen(parseBoolean(d & 0x08));
                        break;
                    case 2:
                        builder.stateFeedSwitch(parseBoolean(d & 0x01));
                        builder.statePaperFeed(parseBoolean(d & 0x04));
                        builder.stateReturnWaiting(parseBoolean(d & 0x08));
                        break;
                    case 4:
                        builder.stateFlashMemoryRewriting(parseBoolean(d & 0x01));
                        break;
                    case 5:
                        // The low three bits give a level from 0 to 7, and bit 0x08 gives the
                        // battery error. For example, 0xDB gives level 3 and errBattery true.
                        builder.stateBattery(d & 0x07);
                        builder.errBattery(parseBoolean(d & 0x08));
                        break;
                    // Positions 3, 6 and 7 carry no mapped fields and are skipped.
                    default:
                        break;
                }

                // Set on every pass with the same value, so after the loop stateOffline is simply
                // the inverse of online.
                if (online) { builder.stateOffline(false); }
                else { builder.stateOffline(true); }
            }
            return builder.build();
        }

        public static PrinterStatus parsePrinterStatus(PrinterStatus old, bool online)
        {
            // Null in gives null out, so a caller can pass a missing previous snapshot.
            if (old == null) { return null; }

            PrinterStatus.PrinterStatusBuilder builder = new PrinterStatus.PrinterStatusBuilder(old.clientAddress);
            // Copies every field unchanged except the offline flag, which becomes the inverse of
            // online.
            builder
                .errVoltage(old.errVoltage)
                .errHardware(old.errHardware)
                .errHeadTemperature(old.errHeadTemperature)
                .errOutOfPaper(old.errOutOfPaper)
                .errMarkPaperJam(old.errMarkPaperJam)
                .errCoverOpen(old.errCoverOpen)
                .errBattery(old.errBattery)
                .stateFeedSwitch(old.stateFeedSwitch)
                .statePaperFeed(old.statePaperFeed)
                .stateReturnWaiting(old.stateReturnWaiting)
                .stateFlashMemoryRewriting(old.stateFlashMemoryRewriting)
                .stateBattery(old.stateBattery)
                .stateOffline(!online);
            return builder.build();
        }

        public static Boolean isPrinterStatus(byte[] data, int start, int length)
        {
            // The high nibble of the first byte must be 0xC and that of every later byte 0xD. For
            // example, C5 D1 D0 D0 D0 D3 D0 D0 passes, while a later byte starting with C fails. A
            // length of zero or less skips the loop and returns true.
            for (int i = start; i < start + length; ++i) {
                // Uses the same modulo wrap as the parser, so both read the identical bytes.
                byte d = (byte)(data[i % data.Length] & 0xF0);

                if (i == start) {
                    if (d != 0xC0) {
                        return false;
                    }
                }
                else {
                    if (d != 0xD0) {
                        return false;
                    }
                }
            }
            return true;
        }

        private static bool parseBoolean(int n)
        {
            // Any non-zero masked value counts as set.
            return !(n == 0x00);
        }

        public bool GetErrVoltage()
        {
            return errVoltage;
        }

        public bool GetErrHardware()
        {
            return errHardware;
        }

        public bool GetErrHeadTemperature()
        {
            return errHeadTemperature;
        }

        public bool GetErrOutOfPaper()
        {
            return errOutOfPaper;
        }

        public bool GetErrMarkPaperJam()
        {
            // Throws ERR_UNSUPPORTED_METHOD only when a printer is registered and reports this
            // flag as unavailable; otherwise it returns the stored bit.
            if (mPrinter != null && (false == mPrinter.GET_ERR_MARK_PAPER_JAM)) {
                throw new PrinterException(ErrorCode.ERR_UNSUPPORTED_METHOD,
                        "An unsupported method was specified.");
            }

            return errMarkPaperJam;
        }

        public bool GetErrCoverOpen()
        {
            // Applies the same registered-printer check as GetErrMarkPaperJam, here for the
            // cover-open flag.
            if (mPrinter != null && (false == mPrinter.GET_ERR_COVER_OPEN)) {
                throw new PrinterException(ErrorCode.ERR_UNSUPPORTED_METHOD,
                        "An unsupported method was specified.");
            }

            return errCoverOpen;
        }

        public bool GetErrBattery()
        {
            return errBattery;
        }

        public bool GetErrOffline()
        {
            // Returns the offline state, which parsing sets from its online argument rather than
            // from any status bit.
            return stateOffline;
        }

        public bool GetStateFeedSwitch()
        {
            return stateFeedSwitch;
        }

        public bool GetStatePaperFeed()
        {
            return statePaperFeed;
        }

        public bool GetStateReturnWaiting()
        {
            return stateReturnWaiting;
        }

        public bool GetStateFlashMemoryRewriting()
        {
            return stateFlashMemoryRewriting;
        }

        public int GetStateBattery()
        {
            // From 0 to 7 when parsed from a block; 3 when never set.
            return stateBattery;
        }
    }
}
