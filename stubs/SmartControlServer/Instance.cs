// Stand-in for the Smart Control program: one instance, its state and the requests it answers. It computes
// each answer from what it was sent; it does no real vision work (see ../../README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Smart_Control.NET_wrapper;

namespace SmartControlServer
{
    partial class Instance
    {
        // The error code of each kind of failure
        enum Failure { None, BadPlate, NoCalibration, NoMetrology, NoFodReference, SizesDiffer, NoGapReference, NoImages, NoFolderImages, NoDxfPly, NoDxf, UnknownLayer, BadView, BadExposure, UnknownCamera, NoAcquisition }

        readonly Dictionary<byte, Func<Wire, string>> _requests;
        readonly StringBuilder _output = new StringBuilder();
        readonly StringBuilder _log = new StringBuilder();
        readonly Dictionary<int, string[]> _failures = new Dictionary<int, string[]>();

        Dictionary<int, float> _scales = new Dictionary<int, float>(); // px per mm, by configuration
        int? _metrology;
        int _parameters;

        readonly int _cameras;
        float _exposure = 0.5f;
        bool _autoExposure;

        public Instance(int cameras)
        {
            _cameras = cameras;
            _requests = new Dictionary<byte, Func<Wire, string>>
            {
                { Codes.SC_DISCONNECT, wire => null },
                { Codes.SC_DISCONNECT_RM_INSTANCE, wire => null },
                { Codes.SC_QUIT, wire => null },
                { Codes.SC_KILL, wire => null },
                { Codes.SC_PING, Ping },
                { Codes.SC_GET_OUTPUT, wire => Answer(wire, _output) },
                { Codes.SC_GET_LOG, wire => Answer(wire, _log) },
                { Codes.SC_CLEAN_LOG, CleanLog },
                { Codes.SC_GET_ERROR, GetError },
                { Codes.SC_CALIBRATE, Calibrate },
                { Codes.SC_METROLOGY_SET, SetMetrology },
                { Codes.SC_DELETE_METROLOGY, DeleteMetrology },
                { Codes.SC_PX_TO_MM, wire => Convert(wire, false) },
                { Codes.SC_MM_TO_PX, wire => Convert(wire, true) },
                { Codes.SC_PARAMETERS, SetParameters },
                { Codes.SC_FIBORI, FiberOrientation },
                { Codes.SC_FIBORILOCAL, LocalFiberOrientation },
                { Codes.SC_FIBORIFOD, FiberOrientationAndFod },
                { Codes.SC_FOD_REF, wire => Reference(wire, ref _fodReference) },
                { Codes.SC_DETECT_FOD, DetectFod },
                { Codes.SC_GAP_REF, wire => Reference(wire, ref _gapReference) },
                { Codes.SC_MEASURE_GAP, MeasureGap },
                { Codes.SC_MEASURE_EDGES, MeasureEdges },
                { Codes.SC_NORMALIZE_IMAGE, Normalize },
                { Codes.SC_UPLOAD, AddImage },
                { Codes.SC_STITCH_LAYER, StitchLayer },
                { Codes.SC_STITCH_FOLDER, StitchFolder },
                { Codes.SC_DXF_STACKING, wire => ReadDxf(wire, true) },
                { Codes.SC_DXF_CUTTING, wire => ReadDxf(wire, false) },
                { Codes.SC_RESET_DXF_MANAGER, ResetDxfManager },
                { Codes.SC_NEW_LAYER, NewLayer },
                { Codes.SC_GET_STACKING_PLIES, wire => WritePlies(wire, _dxf) },
                { Codes.SC_GET_DETECTED_PLIES, wire => WritePlies(wire, _detected) },
                { Codes.SC_DOWNLOAD_DXF_IMAGE, DxfImage },
                { Codes.SC_GET_SHOOTING_POSITIONS, ShootingPositions },
                { Codes.SC_ONE_SHOT_PLIES_DETECTION, OneShotDetection },
                { Codes.SC_DOWNLOAD_PLY_DETECTION_IMAGE, wire => null },
                { Codes.SC_GET_REPORT, wire => WriteReport(wire) },
                { Codes.SC_LOAD_CAMERAS, LoadCameras },
                { Codes.SC_GET_NUMBER_CAMERAS, GetNumberOfCameras },
                { Codes.SC_CHANGE_CAMERA, ChangeCamera },
                { Codes.SC_SET_EXPOSURE, SetExposure },
                { Codes.SC_AUTO_EXPOSURE, SetAutoExposure },
                { Codes.SC_GET_EXPOSURE, GetExposure },
                { Codes.SC_START_CAMERA_ACQUISITION, StartAcquisition },
                { Codes.SC_CURRENT_IMAGE, CurrentImage },
                { Codes.SC_STOP_CAMERA_ACQUISITION, StopAcquisition },
            };
        }

        // Serves one request and prints its line; a code that is no request is passed over.
        public void Serve(byte code, Wire wire)
        {
            Func<Wire, string> request;
            if (!_requests.TryGetValue(code, out request))
                return;
            string detail = request(wire);
            string line = typeof(Codes).GetFields().First(field => (byte)field.GetValue(null) == code).Name;
            if (detail != null)
                line += " " + detail;
            Console.WriteLine(line);
            _output.AppendLine(line);
        }

        int Fail(Failure failure, string text)
        {
            string datetime = DateTime.UtcNow.ToString(CultureInfo.GetCultureInfo("en-US"));
            _failures[(int)failure] = new[] { datetime, "ERROR", text };
            _log.AppendLine(datetime + " ERROR " + text);
            return (int)failure;
        }

        string Ping(Wire wire)
        {
            wire.WriteCode(Codes.SC_PING);
            wire.WriteInt(0);
            return null;
        }

        string Answer(Wire wire, StringBuilder text)
        {
            wire.WriteString(text.ToString());
            wire.WriteInt(0);
            return null;
        }

        string CleanLog(Wire wire)
        {
            _log.Clear();
            wire.WriteInt(0);
            return null;
        }

        string GetError(Wire wire)
        {
            int code = wire.ReadInt();
            string[] failure;
            if (!_failures.TryGetValue(code, out failure))
                failure = new[] { " ", " ", " " };
            foreach (string field in failure)
                wire.WriteString(field);
            return code.ToString();
        }

        string Calibrate(Wire wire)
        {
            int id = wire.ReadInt();
            var plate = wire.ReadImage();
            float length = wire.ReadFloat();
            float width = wire.ReadFloat();
            if (length > 0 && width > 0)
            {
                _scales[id] = plate.Width / length;
                wire.WriteInt(0);
            }
            else
                wire.WriteInt(Fail(Failure.BadPlate, "The plate's length and width must be above 0"));
            wire.WriteImage(plate);
            return id.ToString();
        }

        int NoCalibration(int id)
        {
            return Fail(Failure.NoCalibration, "Configuration " + id + " has no calibration");
        }

        string SetMetrology(Wire wire)
        {
            int id = wire.ReadInt();
            if (_scales.ContainsKey(id))
            {
                _metrology = id;
                wire.WriteInt(0);
            }
            else
                wire.WriteInt(NoCalibration(id));
            return id.ToString();
        }

        string DeleteMetrology(Wire wire)
        {
            int id = wire.ReadInt();
            wire.WriteInt(_scales.Remove(id) ? 0 : NoCalibration(id));
            return id.ToString();
        }

        // The px per mm of the active metrology
        bool Scale(out float scale)
        {
            scale = 1;
            return _metrology.HasValue && _scales.TryGetValue(_metrology.Value, out scale);
        }

        int NoMetrology()
        {
            return Fail(Failure.NoMetrology, "No active metrology");
        }

        string Convert(Wire wire, bool toPx)
        {
            float value = wire.ReadFloat();
            float scale;
            if (Scale(out scale))
            {
                wire.WriteInt(0);
                wire.WriteFloat(toPx ? value * scale : value / scale);
            }
            else
            {
                wire.WriteInt(NoMetrology());
                wire.WriteFloat(value);
            }
            return value.ToString(CultureInfo.InvariantCulture);
        }

        string SetParameters(Wire wire)
        {
            _parameters = wire.ReadInt();
            wire.WriteInt(0);
            return _parameters.ToString();
        }

        string LoadCameras(Wire wire)
        {
            wire.WriteInt(0);
            return _cameras.ToString();
        }

        string GetNumberOfCameras(Wire wire)
        {
            wire.WriteInt(_cameras);
            wire.WriteInt(0);
            return null;
        }

        string ChangeCamera(Wire wire)
        {
            int id = wire.ReadInt();
            wire.WriteInt(id >= 0 && id < _cameras ? 0 : Fail(Failure.UnknownCamera, "No camera " + id));
            return id.ToString();
        }

        float Exposure
        {
            get { return _autoExposure ? 0.5f : _exposure; }
        }

        string SetExposure(Wire wire)
        {
            float value = wire.ReadFloat();
            if (value > 0 && value <= 1)
            {
                _exposure = value;
                wire.WriteInt(0);
            }
            else
                wire.WriteInt(Fail(Failure.BadExposure, "The exposure must be in (0, 1]"));
            wire.WriteFloat(Exposure);
            return value.ToString(CultureInfo.InvariantCulture);
        }

        string SetAutoExposure(Wire wire)
        {
            _autoExposure = wire.ReadBool();
            wire.WriteInt(0);
            return _autoExposure.ToString();
        }

        string GetExposure(Wire wire)
        {
            wire.WriteInt(0);
            wire.WriteFloat(Exposure);
            return null;
        }
    }
}
