/*
 * Checks calibration and the conversions it enables, and how parameters are sent. A 200 mm plate
 * imaged 400 px wide gives 2 px per mm once activated: 100 px is 50 mm, and 10 mm is 20 px. Once
 * the calibration is deleted, values come back unconverted with an error.
 */
using Xunit;

public class MetrologyTests : StandInTest
{
    [Fact]
    public void ConvertsWithTheScaleOfTheActivatedCalibration()
    {
        var calibration = sc.Calibrate(0, White(400, 100), 200f, 50f);
        Assert.Equal("", calibration.Item1.type);
        Assert.Equal(400, calibration.Item2.Width);

        Assert.Equal("", sc.ActivateMetrology(0).type);
        Assert.Equal(50f, sc.PxToMm(100f).Item2);
        Assert.Equal(20f, sc.MmToPx(10f).Item2);

        Assert.Equal("", sc.DeleteMetrology(0).type);
        var unconverted = sc.PxToMm(100f);
        Assert.Equal("No active metrology", unconverted.Item1.text);
        Assert.Equal(100f, unconverted.Item2);
    }

    [Fact]
    public void RefusesABadPlateAndAnUncalibratedConfiguration()
    {
        // A plate width of 0 is refused.
        Assert.Equal("ERROR", sc.Calibrate(1, White(400, 100), 0f, 50f).Item1.type);
        Assert.Equal("Configuration 1 has no calibration", sc.ActivateMetrology(1).text);
        Assert.Equal("Configuration 1 has no calibration", sc.DeleteMetrology(1).text);
    }

    [Fact]
    public void SetParametersSendsTheSumOfTheCoresChosen()
    {
        Parameters parameters = new Parameters();
        parameters.processing_cores.shape = true;
        parameters.processing_cores.fod = true;

        Assert.Equal("", sc.SetParameters(parameters).type);
        // The log line carries the sum of the chosen cores' values, 5 for shape and fod.
        Assert.Contains("SC_PARAMETERS 5", Output());
    }
}
