/*
 * Turns a 32-bit address into dotted text in two byte orders: the standard form writes the highest
 * byte first and the non-standard form writes the lowest byte first.
 */
using System;

namespace Elviria.MT4Net {
    public class MT4Util {
        public static String MT4IPToUrlStandard(uint ip) {
            var temp = ip;
            var result = "";
            // All four bytes are written, zero bytes included.
            for( var i = 0; i < 3; i++ ) {
                result = '.' + (temp & 0xFF).ToString() + result;
                temp = temp >> 8;
            }
            return (temp & 0xFF).ToString() + result;
        }

        public static String MT4IPToUrlNonStandard(uint ip) {
            var temp = ip;
            var result = "";
            for (var i = 0; i < 3; i++) {
                result = result + (temp & 0xFF).ToString() + '.';
                temp = temp >> 8;
            }
            return result + (temp & 0xFF).ToString();
        }
    }
}
