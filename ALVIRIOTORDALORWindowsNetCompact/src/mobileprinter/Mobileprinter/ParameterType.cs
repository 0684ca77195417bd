namespace mobileprinter.Mobileprinter
{
    /// <summary>
    /// Parameter layouts of the code commands; the others are PrinterBase.BARCODE_PARAMETER_TYPE_RP
    /// and BARCODE_PARAMETER_TYPE_MP_B.
    /// </summary>
    public static class ParameterType
    {
        public const int PARAMETER_TYPE_STANDARD = 0;
    }
}
