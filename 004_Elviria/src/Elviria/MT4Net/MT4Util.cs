using System;

namespace Elviria.MT4Net {
    public class MT4Util {
        public static String MT4IPToUrlStandard(uint ip) {
            var temp = ip;
            var curr = ip >> 8;
            var result = "";
            if( curr > 0 ) {
                var next = curr;
                do {
                    result = '.' + (temp & 0xFF).ToString() + result;
                    temp = next;
                    next = temp >> 8;
                } while ( next > 0);
            }
            return (temp & 0xFF).ToString() + result;
        }

        public static String MT4IPToUrlNonStandard(uint ip) {
            var temp = ip;
            var curr = ip >> 8;
            var result = "";
            if (curr > 0) {
                var next = curr;
                do {
                    result = result + (temp & 0xFF).ToString() + '.';
                    temp = next;
                    next = temp >> 8;
                } while (next > 0);
            }
            return result + (temp & 0xFF).ToString();
        }
    }
}
