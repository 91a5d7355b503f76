using Xunit;

namespace ValvoVanTests
{
    public class LocalTests
    {
        [Fact]
        public void ControlConstructsWithNoDevicePresent()
        {
            var control = Rig.NewControl();
            Assert.Equal(0, control.GetNumberOfOCTDevicesPresent());
            Assert.False(control.CheckIfDAQPresent());
            control.ShutdownOCTControl();
        }

        [Fact]
        public void HostErrorCodesAreTranslatedLocally()
        {
            var control = Rig.NewControl();
            Assert.Equal("OCT Control: Checksum Error", control.GetErrorString(1003));
            string text = "";
            control.GetCErrorString(1002, ref text);
            Assert.Equal("OCT Control: No Device Present", text);
            Assert.Equal("OCT Control: Unknown Error  1999", control.GetErrorString(1999));
            control.ShutdownOCTControl();
        }

        [Fact]
        public void SystemTypesAndBoardVersionsHaveNames()
        {
            var control = Rig.NewControl();
            Assert.Equal("DAQ", control.GetSystemTypeString(42));
            Assert.Equal("Engine Gen 2", control.GetSystemTypeString(43));
            Assert.Equal("", control.GetSystemTypeString(7));
            Assert.Equal("Rev B", control.GetBoardVersionString(1));
            Assert.Equal("SFF Rev A", control.GetBoardVersionString(6));
            Assert.Equal("", control.GetBoardVersionString(9));
            Assert.Equal("Light Source", control.GetSystemTypeName(40));
            Assert.Equal("DAQ", control.GetSystemTypeName(42));
            Assert.Equal("Unknown", control.GetSystemTypeName(43));
            control.ShutdownOCTControl();
        }
    }
}
