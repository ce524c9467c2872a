/*
 * Checks the CRC of the check string "123456789", both as a number and as two bytes sent low byte
 * first.
 */
using System.Text;
using Smart_Control.NET_wrapper;
using Xunit;

public class Crc16CcittTests
{
    [Fact]
    public void ChecksumOfTheCheckStringIsLowByteFirst()
    {
        byte[] check = Encoding.ASCII.GetBytes("123456789");

        Assert.Equal(0x29B1, new Crc16Ccitt().ComputeChecksum(check));
        Assert.Equal(new byte[] { 0xB1, 0x29 }, new Crc16Ccitt().ComputeChecksumBytes(check));
    }
}
