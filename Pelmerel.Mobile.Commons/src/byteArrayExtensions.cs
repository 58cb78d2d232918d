/*
 * Turns a byte array into lowercase hex with two digits per byte, so {0x0A, 0xFF} gives "0aff".
 */
namespace Pelmerel.Mobile.Commons;

using System;
using System.Text;

public static class ByteArrayExtensions {
    public static String ToHexString(this Byte[] byteArray) {
        var hex = new StringBuilder();
        foreach (var b in byteArray) {
            hex.Append(b.ToString("x2").ToLower());
        }

        return hex.ToString();
    }
}
