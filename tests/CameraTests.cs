using Xunit;

public class CameraTests : StandInTest
{
    [Fact]
    public void ExposureIsSetWithinItsRangeOrAutomatic()
    {
        Assert.Equal("", sc.SetExposure(0.2f).type);
        // The float travels as its four bytes, so exact equality holds.
        Assert.Equal(0.2f, sc.GetExposure().Item2);

        Assert.Equal("The exposure must be in (0, 1]", sc.SetExposure(1.5f).text);
        // 0 lies outside (0, 1] as well. Neither refused value may change the 0.2 already set.
        Assert.Equal("ERROR", sc.SetExposure(0f).type);
        Assert.Equal(0.2f, sc.GetExposure().Item2);

        Assert.Equal("", sc.SetAutoExposure().type);
        Assert.Equal(0.5f, sc.GetExposure().Item2);
    }

    [Fact]
    public void CamerasAreCountedAndChosenById()
    {
        Assert.Equal("", sc.LoadCameras().type);
        // StandIn starts the server with two cameras, so valid ids are 0 and 1.
        Assert.Equal(2, sc.GetNumberOfCameras().Item2);
        Assert.Equal("", sc.ChangeCamera(1).type);
        Assert.Equal("No camera 2", sc.ChangeCamera(2).text);
    }
}
