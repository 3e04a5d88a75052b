/*
 * Computes a 16-bit CRC with a lookup table built from the 0x1021 polynomial, taking the high bit
 * first. The constructor fills a static 256-entry table shared by every instance. The public
 * CalcCRC starts from 0xFFFF, folds in the fixed byte CRC16_CODE, then folds in each data byte
 * through the private single-byte step.
 */
namespace OBTANOR.XNA.Helper.Misc
{
    public class Crc16
    {
        private enum CRC_CODES : ushort
        {
            POLYNOMIAL_CITT = 0x1021,    // x16 + x12 + x5 + 1 (CRC-CCITT)
            POLYNOMIAL_OTHER = 0x8005,   // x16 + x15 + x2 + 1 (Same as CRC-16)
            POLYNOMIAL_SEED = 0xFFFF,    // Common CRC seed
        }

        /// <summary>
        /// Static, so every constructor refills the same table with the same values.
        /// </summary>
        private static ushort[] CRC16_POLYNOMIAL_TABLE = new ushort[256];

        private const byte CRC16_CODE = 0x32;

        public Crc16()
        {
            InitDleCrc16((ushort)CRC_CODES.POLYNOMIAL_CITT);
        }

        private void InitDleCrc16(ushort wPolynomial)
        {
            for (int i = 0; i < CRC16_POLYNOMIAL_TABLE.Length; i++)
            {
                // The byte sits in bits 8 to 15, so its top bit lines up with bit 15 of crc for
                // the 0x8000 test.
                int k = i << 8;
                ushort crc = 0;

                for (int j = 0; j < 8; j++)
                {
                    if (((crc ^ k) & 0x8000) != 0)
                        crc = (ushort)((crc << 1) ^ wPolynomial);
                    else
                        crc <<= 1;

                    k <<= 1;
                }

                CRC16_POLYNOMIAL_TABLE[i] = crc;
            }
        }

        public ushort CalcCRC(byte[] pData, int wCount)
        {
            ushort wTemp;
            ushort wCRC16 = (ushort)CRC_CODES.POLYNOMIAL_SEED;

            // The fixed byte goes in before any data, so an empty input (wCount 0) still gives the
            // CRC of that one byte.
            wTemp = CalcCRC(CRC16_CODE, wCRC16);

            // wCount must not exceed pData.Length, or pData[i] throws.
            for (int i = 0; i < wCount; i++)
            {
                wTemp = CalcCRC(pData[i], wTemp);
            }

            wCRC16 = wTemp;
            return wCRC16;
        }

        #region Work Area

        private ushort CalcCRC(byte byData, ushort wCheck16)
        {
            // Index = running high byte XOR data byte. Example: wCheck16 0xFFFF and byte 0x00 give
            // index 0xFF and result 0xFF00 ^ table[0xFF]; the cast drops the bits shifted above
            // 16.
            return (ushort)((wCheck16 << 8) ^ CRC16_POLYNOMIAL_TABLE[((wCheck16 >> 8) ^ byData) & 0xFF]);
        }

        #endregion
    }
}
