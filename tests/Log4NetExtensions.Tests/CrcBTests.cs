/*
 * Checks that CrcB.Calculate returns the fixed value 0x906E for the string "123456789".
 */
using PrisaZa.Log4NetExtenstions;
using Xunit;

namespace Log4NetExtensions.Tests
{
    public class CrcBTests
    {
        [Fact]
        public void CrcBGivesTheCheckValue()
        {
            Assert.Equal(0x906Eu, new CrcB().Calculate("123456789"));
        }
    }
}
