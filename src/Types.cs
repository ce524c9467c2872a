/// <summary>
/// Plain value structs for ply data: a ply's name, position (x, y, angle), fiber orientation and
/// three-dimensional contour array; a matched ply carrying a matching score; and a report ply
/// adding local orientation arrays, a fod flag and error statistics. Layer groups report plies
/// under an id, and Parameters holds three boolean processing flags.
/// </summary>
public struct Ply
{
    public string name;
    public Position position;
    public float fiber_orientation;
    public float[,,] contour;
}

public struct Matched_Ply
{
    public Position position;
    public float fiber_orientation;
    public float[,,] contour;
    public float matching_score;
}

public struct Report_Ply
{
    public string name;
    public Position position;
    public float fiber_orientation;
    public float[,,] contour;
    public float[,,] fiber_local_orientation;
    public bool fod;
    /// <summary>
    /// Copying a Report_Ply copies this struct by value, but its contour array is a reference
    /// shared by both copies.
    /// </summary>
    public Matched_Ply matched_ply;
    public Statistics stat;
    /// <summary>
    /// Unlike the other fields, this one is internal, so it is visible only inside its own
    /// assembly.
    /// </summary>
    internal float[,,] fiber_local_orientation_std;
}

public struct Statistics
{
    public float ten_percent_error; //10th percentile of the error
    public float mean_error; // mean of the error
    public float median_error; // median of the error
    public float standard_deviation; // SD of the error
}

public struct Position
{
    public float x;
    public float y;
    public float angle;
}

public struct Parameters
{
    public ProcessingCoresSelection processing_cores;
}

public struct ProcessingCoresSelection
{
    public bool shape;
    public bool fiber_orientation;
    public bool fod;
}

public struct Layer
{
    public int id;
    public Report_Ply[] plies;
}
