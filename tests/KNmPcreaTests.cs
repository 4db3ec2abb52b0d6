using System.Runtime.InteropServices;
using KNmPcreaBD;
using Xunit;

namespace KNmPcreaBD.Tests
{
    public class KNmPcreaTests
    {
        [Fact]
        public void CallBeforeSetAppserverIsComExceptionNamingNullReference()
        {
            KNmPcrea pcrea = new KNmPcrea();
            object dataOut;
            COMException e = Assert.Throws<COMException>(() => pcrea.Generic(new object[] { "a" }, out dataOut));
            Assert.Contains("NullReferenceException", e.Message);
        }
    }
}
