using System.Collections.Generic;
using System.Text;

namespace PrisaZa.Log4NetExtenstions {
    /// <summary>
    ///     Implementation of CRC16B calculator.
    /// </summary>
    public class CrcB {
        const ushort CrcBDefault = 0xFFFF;
        
        public uint Calculate(string data) {
            // Hashes the UTF-8 bytes; a null string throws. The result fits in 16 bits though the
            // return type is uint, so distinct messages can share a checksum.
            return ComputeCrc(Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        /// Computes the CRC for the <paramref name="bytes"/> using CRC16-B calculation.
        /// </summary>
        /// <param name="bytes">The input data.</param>
        /// <returns>
        /// The CRC for the <paramref name="bytes"/> using CRC16-B calculation.
        /// </returns>
        static ushort ComputeCrc( IEnumerable<byte> bytes ) {
            ushort crc = CrcBDefault;

            foreach ( var b in bytes ) {
                crc = UpdateCrc( b, crc );
            }

            // The final register value is inverted (ones' complement).
            return unchecked((ushort)~crc);
        }

        static ushort UpdateCrc( byte b, ushort crc ) {
            var data = unchecked((byte)(b ^ (byte)(crc & 0xff)));
            data = unchecked((byte)(data ^ (byte)(data << 4)));

            return unchecked((ushort)((crc >> 8) ^ (data << 8) ^ (data << 3) ^ (data >> 4)));
        }
    }
}
