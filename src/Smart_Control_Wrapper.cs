using Smart_Control.NET_wrapper;
using Smart_Control.NET_wrapper.system;
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

/*!
* \brief Main class of the C# wrapper of Smart Control
* \mainpage Main library
* This class allows to control Smart Control and to use all its functionalities as each functions contains the network configuration and code for classic requests to Smart Control. 
* \note Everything in this class is synchronous. When Smart Control is iddle, you are allowed to start a function. But if a function is already running, a Lock will be activated until this current function has completed. The lock mechanism is internal and don't need a management.
*/
public class SmartControl
{
    private Network _net;

    /// <summary>
    /// Public, so it can be inspected or cleared from outside. Writing it directly skips the
    /// PulseAll in Unlock, so threads already waiting would not wake up until some later Unlock.
    /// </summary>
    public bool _locked;

    private readonly object _lock_sync = new object();

    /// <summary>
    /// Last status code read from Smart Control. GetError sets it back to 0 once it has fetched the
    /// details, so after a failed request it usually reads 0 again. The description is in the
    /// returned Error.
    /// </summary>
    public int error;

    /*!
    * \brief Default constructor, use localhost ip (127.0.0.1) as server ip 
    */
    public SmartControl()
    {
        // The default target is the local machine, passed to the Network constructor.
        _net = new Network("127.0.0.1");
    }

    /*!
    *\brief Constructor using custom ip
    * \param ServerName: IP address of the computer running SC e.g "127.0.0.1"
    */
    public SmartControl(string ServerName)
    {
        // Here the address is set through SetServerName on a default Network instead.
        _net = new Network();
        _net.SetServerName(ServerName);
    }

    /// <summary>
    /// Non-reentrant gate held across a whole request and reply. A thread that calls Lock again
    /// while holding it waits forever, so helpers run inside a locked section must not lock:
    /// GetError with alone false, GetReport with acquisition true, and the private
    /// UploadImage(Bitmap).
    /// </summary>
    private void Lock()
    {
        lock (_lock_sync)
        {
            // A while loop rather than an if, because PulseAll wakes every waiter and only the
            // first to re-enter can take the flag. The rest must check again and go back to
            // waiting.
            while(_locked)
                Monitor.Wait(_lock_sync);
            _locked = true;
        }
    }

    /// <summary>
    /// Clears the flag and wakes all waiters whichever thread set it. Nothing here ties the flag to
    /// its owner.
    /// </summary>
    private void Unlock()
    {
        lock (_lock_sync)
        {
            _locked = false;
            Monitor.PulseAll(_lock_sync);
        }
    }

    /*!
    * \brief Make sure lock is set to false to avoid deadlock
    */
    public void ForceUnlock()
    {
        Unlock();
    }
    /*!
    * \brief Change server name/IP of the computer running SC.
    *
    * \param ServerName: Either an ipv4 address like "127.0.0.1" or a full DNS adress in string
    *
    * This function allow the user to change to ServerName inside of the wrapper. This function allows the user to connect multiple SC instance from different computers, altought the typical case is using this function to change the ServerName from 127.0.0.1 to another ip address.
    */
    public void SetServerName(String ServerName)
    {
        // Changing the server name under the lock keeps it from switching in the middle of another
        // request.
        Lock();
        _net.SetServerName(ServerName);
        Unlock();
    }
    /*!
    * \brief Connect to an SC instance of the program.
    *
    * \return Return true if the connection is established, false if not. If the return value is false, the most common cause is the absence of running SC program on the computer.
    *
    * [Functionality of the function]
    * Open the Network* socket inside the C++ and start the connection process
    */
    public Boolean Connect()
    {
        Lock();

        // Returned as is. No status integer is read after connecting.
        Boolean connected = _net.Connect();

        Unlock();

        return connected;
    }
    /*!
    * \brief Disconnect to the instance, so the instance of the SC program will stay open and wait for a new connection.
    *
    * \return Return an Error struct. (See method 2.4) The datetime will contain local time and type and text the description of the error that occured inside of the program itself.
    * 
    * [Functionality of the function]
    * First it request the code of the last error to the SC program, this allows to verify the proper work of the program and ensure the user that everything went well. Then classical disconnect process is started.
    */
    public Error Disconnect()
    {
        Error err = new Error();
        // IsConnected takes and releases the lock, so the check and the request below run in two
        // separate locked sections.
        if (IsConnected())
        {
            Lock();
            _net.Disconnect();
            // The status integer is read after the disconnect request, so a failure recorded
            // earlier in Smart Control is reported by this call.
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
            err.GetConnectionError();
        return err;
    }
    /*!
    * \brief Disconnect to the instance, and remove the instance, so the SC program will be closed and the other instances running will keep working fine.
    * \return Return an Error struct. (See method 2.4) The datetime will contain local time and type and text the description of the error that occured inside of the program itself.
    * 
    * [Functionality of the function]
    * First it request the code of the last error to the SC program, this allows to verify the proper work of the program and ensure the user that everything went well. Then special disconnect process is started that causes the closing of SC program.
    */
    public Error DisconnectAndRemoveInstance()
    {
        Error err = new Error();
        if (IsConnected())
        {
            Lock();
            _net.DisconnectAndRemoveInstance();
            // Same status read as Disconnect, sent before Smart Control closes its instance.
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error,false);
            Unlock();
        }
        else
            err.GetConnectionError();
        return err;
    }

    /*!
    * \brief Reset the connection between the wrapper and the Smart Control program.
    * 
    * [Functionality of the function]
    * First it request disconnection, then the destruction of the socket, ending all ressources allocated for this socket. This function can be useful in situation when multiple request have failed, it's considered safe to reboot the whole socket.
    */
    public void Reset()
    {
        // Disconnect then Connect under one lock, so no other request runs on the half-reset
        // socket. The result of Connect is discarded; use IsConnected to check it.
        Lock();
        _net.Disconnect();
        _net.Connect();
        Unlock();
    }

    /*!
    * \brief Verify if the connection is established.
    * \return Return true if the connection is established, false if not.
    *
    * Verify the status of the connection between the two instances.
    */
    public Boolean IsConnected()
    {
        Lock();
        // Takes the lock, so it must not be called from inside a locked section.
        Boolean connected = _net.IsConnected();
        Unlock();
        return connected;
    }
    /*!
    * \brief Ping the SC program.
    * \return Return a float value indicating the time for the ping response and an Error struct. (See method 2.4) The datetime will contain local time and type and text the description of the error that occured inside of the program itself.
    *
    * This function sends a packet of integer containing the Ping code and then time the time elapsed in the response.
    *
    * \code
    SmartControl sc = new SmartControl();
    bool result = sc.Connect();
    var ping = sc.Ping();
    var err = ping.Item1;
    float time = ping.Item2;
    print("Ping time in milliseconds: " + time);
    * \endcode
    */
    public Tuple<Error, float> Ping()
    {
        Error err = new Error();
        Stopwatch stopwatch = new Stopwatch();
        if (IsConnected())
        {
            Lock();
            // The timing covers only sending the code and waiting for its echo. Reading the status
            // integer afterwards is not included. When not connected, the stopwatch never starts
            // and 0 ms is returned.
            stopwatch.Start();
            _net.SendCode(Codes.SC_PING);
            _net.WaitForCode(Codes.SC_PING);
            stopwatch.Stop();
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
            err.GetConnectionError();

        return new Tuple<Error, float>(err, (float)stopwatch.Elapsed.TotalMilliseconds);
    }

    /*!
    * \brief Clears the log file generated by SC.
    *
    * \return Returns an Error struct. (See method 2.4) The datetime will contain local time and type and text the description of the error that occured inside of the program itself.
    *
    * [Functionality of the function]
    * This function send a code to the program, the execution of this code in SC is the following: erase the content of the log file, The file will be recreated the next time an error occur. 
    */
    public Error CleanLog()
    {
        Error err = new Error();
        if (IsConnected())
        {
            Lock();
            // Only the status integer comes back.
            _net.SendCode(Codes.SC_CLEAN_LOG);
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
            err.GetConnectionError();

        return err;
    }

    /*!
    * \brief Close the SC instance that the wrapper is connected to.
    *
    * \code
    sc.Close();
    * \endcode
    */
    public void Close()
    {
        // No connection check and no reply is read. The code is sent and the method returns.
        Lock();
        _net.SendCode(Codes.SC_QUIT);
        Unlock();
    }

    /*!
    * \brief Kill the SC instance that the wrapper is connected to.
    *
    * \code
    sc.Kill();
    * \endcode
    */
    public void Kill()
    {
        // Like Close, fire and forget, with no status read.
        Lock();
        _net.SendCode(Codes.SC_KILL);
        Unlock();
    }
    /*!
    * \brief Request SC standard output .
    *
    * \return Returns an Error struct that contains the error and the output of the SC instance. This return must be accessed with item1 for the error value and item2 for the output as string.
    *
    * [Functionality of the function]
    * Request the standard ouput of the SC instance. The output string can contain text and numbers. This method can be useful to verify that SC works fine.
    */
    public Tuple<Error, string> GetOutput()
    {
        Error err = new Error();
        // A single space is returned when not connected, not an empty string.
        string output = " ";

        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_GET_OUTPUT);
            // Here the output string comes before the status integer. The same holds for GetLog.
            output = _net.ReceiveString();
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
            err.GetConnectionError();
        return new Tuple<Error, string>(err, output);
    }

    /*!
    * \brief Starts the calibration process.
    *
    * \return Returns an Error struct that contains the error and a bitmap resulting of the metrology that was achieved. Either an error or a bitmap resulting of the metrology was created.
    *
    * [Functionality of the function]
    * This function create a new Smart_Control::metrology::Manager object in the program. By uploading an image on Smart Control, asking for a calibration, the metrology manager object will create checkpoints based on the width and lenght of the image (the calibration plate). This process needs detaction and recognition of the calibration plate. The function return an error if the image is not qualified to be used as a calibration plate. The function works only if parameters "custom" is used. See the SetParameters(Parameters) method from this class. Plate details can be added by using the "Calibration_settings" window in Smart Control GUI.
    *
    * \code
    Bitmap bmp = new Bitmap(1, 1);

    if (File.Exists("test_metrologie.bmp"))
    {
	    bmp = (Bitmap)Image.FromFile("test_metrologie.bmp");
    }
    var tuple = sc.Calibrate(0, bmp, 120f * 40f, 60f * 40f);
    var err = tuple.Item1;
    var im = tuple.Item2;
    im.Save("res_calibrate.bmp", ImageFormat.Bmp);
    * \endcode
    */
    public Tuple<Error, Image> Calibrate(int configuration_id, Bitmap bmp,float real_ROI_lenght, float real_ROI_width)
    {
        Image image;
        Error err = new Error();
        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_CALIBRATE);
            // The order is code, configuration id, image, ROI length, ROI width. Each value is the
            // raw BitConverter bytes of an int or a float.
            _net.Send(BitConverter.GetBytes(configuration_id), true);
            // Uses the Bitmap overload, which sends no SC_UPLOAD code and takes no lock. The lock
            // taken just above covers the upload.
            UploadImage(bmp);
            _net.Send(BitConverter.GetBytes(real_ROI_lenght),true);
            _net.Send(BitConverter.GetBytes(real_ROI_width),true);
            error = _net.ReceiveInteger();
            // The image is received before the status is checked, since it follows the status in
            // every reply. On failure, whatever image came back is returned together with the
            // error.
            image = _net.ReceiveImage();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
        {
            // A 1x1 placeholder, so callers always get a non-null Image.
            image = new Bitmap(1, 1);
            err.GetConnectionError();
        }

        return new Tuple<Error, Image>(err, image);
    }

    /*!
    * \brief Activate an existing Smart_Control::metrology::Manager object. 
    *
    * \return Returns an Error struct.
    *
    * [Functionality of the function]
    * This function will set the activated metrology based on the checkpoint created after a 'Calibrate' command (See Calibrate(configuration,Mat,float,float)). If the ID send is wrong or if the metrology was removed by using DeleteMetrology(configuration) an error will be returned. Parameters might be changed (See SetParameters(Parameters)). If metrology manager exist, the changes will be applied. On the other hand if the metrology manager is deleted (See DeleteMetrology(Parameters)) it will create a new metrology manager object.
    *
    * \code
    var err = sc.ActivateMetrology(0);
    * \endcode
    */
    public Error ActivateMetrology(int configuration_id)
    {
        Error err = new Error();
        if (IsConnected())
        {
            Lock();
            // The configuration id follows the code as four raw int bytes.
            _net.SendCode(Codes.SC_METROLOGY_SET);
            _net.Send(BitConverter.GetBytes(configuration_id), true);
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
            err.GetConnectionError();
        return err;
    }

    /*!
    * \brief Deletes an existing Smart_Control::metrology::Manager object. 
    *
    * \return Returns an Error struct.
    *
    * [Functionality of the function]
    * This function will delete a metrology manager that was initialized previously with "Calibrate". 
    *
    * \code
    var err = sc.DeleteMetrology(0);
    * \endcode
    */
    public Error DeleteMetrology(int configuration_id)
    {
        Error err = new Error();
        if (IsConnected())
        {
            Lock();
            // Same layout as ActivateMetrology: code, then configuration id.
            _net.SendCode(Codes.SC_DELETE_METROLOGY);
            _net.Send(BitConverter.GetBytes(configuration_id), true);
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
            err.GetConnectionError();
        return err;
    }

    /*!
    * \brief Allows to set the parameters of processing expected.
    *
    * \return Returns an Error struct. (See method 2.4) The datetime will contain local time and type and text the description of the error that occured inside of the program itself.
    *
    * [Functionality of the function]
    * Parameters sets which process are actured to process the image (if active = true) or are nullified (if active = false). If no parameters are set to true: no processing is applied to input picture but calibration will be done if a calibration plate is detected, if metrology is set active. Processing are treated in order.(Normalize,crop,find shape, register,blur,fiber orientation). If crop is not set to true: shape detection and registration is impossible. So if parameters = [false,false,true,true,...] this function will be outputing an error inside the Error struct (See method 2.4). If you set the processing_cores.fod = true, it will automaticly activate fiber_orientation, the same way if you set show = true. Note that the first parameter is the number of core actived, which mean : shape -> +=1, fiber_orientation -> += 2, fod -> += 4.
    *
    *
    * \code
    Parameters configuration = new Parameters();

    configuration.normalize = true;

    configuration.processing_cores.shape = true;

    configuration.processing_cores.fiber_orientation = true;

    configuration.processing_cores.fod = true;

    var err = SmartControl.SetParameters(configuration);

    * \endcode
    */
    public Error SetParameters(Parameters parameters)
    {
        // The core flags are packed into one integer: shape adds 1, fiber_orientation adds 2 and
        // fod adds 4. For example, shape with fod gives 5, all three give 7 and none gives 0.
        int res = 0;

        if (parameters.processing_cores.shape)
            res += 1;
        if (parameters.processing_cores.fiber_orientation)
            res += 2;
        if (parameters.processing_cores.fod)
            res += 4;
        
        Error err = new Error();

        if(IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_PARAMETERS);
            // Only this packed integer follows the request code.
            _net.Send(BitConverter.GetBytes(res), true);
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
            err.GetConnectionError();
        return err;
    }

    /*!
    * \brief Allows to read a .DXF file
    *
    * \return Returns an Error struct. (See method 2.4) The datetime will contain local time and type and text the description of the error that occured inside of the program itself.
    *
    * [Functionality of the function]
    * Reads a .DXF file. Only the first layer of .DXF file is actually read. If stacking == true, then the ply detection will stack all the plies without respect from their layer. Else, the ply detection methods go layer by layer, starting from the oldest to the youngest.
    *
    * \code
    var err = SmartControl.ReadDXF("dxf.dxf",true);
    * \endcode
    */
    public Error ReadDXF(string dxf_path, bool stacking)
    {
        Error err = new Error();

        byte[] dxf; 

        // The file is read before the connection check, so a missing or unreadable path throws
        // even when Smart Control is not connected.
        using (FileStream fsSource = new FileStream(dxf_path, FileMode.Open, FileAccess.Read))
        {
            dxf = new byte[fsSource.Length];
            fsSource.Read(dxf, 0, (int)fsSource.Length);
        }

        if (IsConnected())
        {
            Lock();
            // The DXF bytes and the stacking flag go in a single Network call. Only the status
            // integer is read back.
            _net.UploadDXF(dxf, stacking);
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
            err.GetConnectionError();
        return err;
    }
    /*!
    * \brief Allows to reset the DXF process
    *
    * \return Returns an Error struct. (See method 2.4) The datetime will contain local time and type and text the description of the error that occured inside of the program itself.
    *
    * [Functionality of the function]
    * This function reset the DXF process, this include reseting the calibration data, the shooting positions so the DXF will act like no data were uploaded in Smart Control. Also, the layer stack is resetted, which means that all layers informations are erased and the layer id count is resetted.
    *
    * \code
    var err = SmartControl.ReadDXF("dxf.dxf",true);
    var err = SmartControl.ResetDXFManager();
    * \endcode
    */
    public Error ResetDXFManager()
    {
        Error err = new Error();
        if (IsConnected())
        {
            Lock();
            // Only a status integer follows. Resetting also restarts layer ids, per the summary
            // above.
            _net.SendCode(Codes.SC_RESET_DXF_MANAGER);
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
            err.GetConnectionError();
        return err;
    }
    
    /// <summary>
    /// Helper for methods that already hold the lock. It sends the BMP bytes with no request code
    /// of its own and reads no reply; the enclosing request's reply is read by the caller.
    /// </summary>
    private void UploadImage(Bitmap bmp)
    {
        MemoryStream ms = new MemoryStream();
        bmp.Save(ms, ImageFormat.Bmp);
        _net.UploadImage(ms.GetBuffer());
        ms.Dispose();
    }

    /*!
    * \brief Request the normalization process of an image.
    *
    * \param bmp: Unaltered bitmap that will be processed by Smart Control
    *
    * \return Returns an Error struct. (See method 2.4) The datetime will contain local time and type and text the description of the error that occured inside of the program itself.
    *
    * [Functionality of the function]
    * This function request the normalization process of an image. The normalization applies a three lobes lanczos filter and pad the image preserving it's ratio with the nearest edge of the image.
    *
    * \code
    var tuple1 = SC.Normalize(bmp1);
    var err = tuple1.Item1;
    var norm = tuple1.Item2;
    norm.Save("res_norm.bmp", ImageFormat.Bmp);
    * \endcode
    */
    public Tuple<Error, Image> Normalize(Bitmap bmp)
    {
        Error err = new Error();
        Image res;

        if (IsConnected())
        {
            Lock();

            _net.SendCode(Codes.SC_NORMALIZE_IMAGE);

            UploadImage(bmp);

            error = _net.ReceiveInteger();

            res = _net.ReceiveImage();

            if (error != 0)
                err = GetError(error, false);

            Unlock();
        }
        else
        {
            // When not connected, the caller's own bitmap is returned, not a copy.
            res = bmp;
            err.GetConnectionError();
        }
        return new Tuple<Error, Image>(err, res);
    }
    /*!
    * \brief Request the process to convert a pixel value to millimeter
    *
    * \param value: The pixel value you would like to convert
    *
    * \return Returns an Error struct. (See method 2.4) The datetime will contain local time and type and text the description of the error that occured inside of the program itself. Also return the value of the millimeter conversion.
    *
    * [Functionality of the function]
    * This function request the conversion of a pixel value inside of Smart Control, which requires a calibration to work. Also the parameters need to activate metrology (See SetParametersAndProcessingPipeline(Parameters)).
    *
    * \code
    var tuple1 = SmartControl.PxToMm(100);
    var err = tuple1.Item1;
    var val = tuple1.Item2;
    * \endcode
    */
    public Tuple<Error, float> PxToMm(float value)
    {
        Error err = new Error();
        float res;
        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_PX_TO_MM);
            _net.Send(BitConverter.GetBytes(value), true);

            // Status first, then the converted float, which is read even on failure to keep the
            // stream aligned.
            error = _net.ReceiveInteger();

            res = _net.ReceiveFloat();

            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }

        else
        {
            // When not connected the input comes back unchanged, so the returned number alone
            // cannot tell a conversion from a failure. The Error has to be checked.
            res = value;
            err.GetConnectionError();
        }
        return new Tuple<Error, float>(err, res);
    }
    /*!
    * \brief Request the process to convert a millimeter value to pixel
    *
    * \param value:The millimeter value you would like to convert
    *
    * \return Returns an Error struct. (See method 2.4) The datetime will contain local time and type and text the description of the error that occured inside of the program itself.
    *
    * [Functionality of the function]
    * This function request the conversion of a millimeter value inside of Smart Control, which requires a calibration to work. Also the parameters need to activate metrology (See SetParametersAndProcessingPipeline(Parameters)).
    *
    * \code
    var tuple1 = SmartControl.MmToPx(100);
    var err = tuple1.Item1;
    var val = tuple1.Item2;
    * \endcode
    */
    public Tuple<Error, float> MmToPx(float value)
    {
        Error err = new Error();
        float res;
        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_MM_TO_PX);
            _net.Send(BitConverter.GetBytes(value), true);

            error = _net.ReceiveInteger();

            res = _net.ReceiveFloat();

            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }

        else
        {
            // Same as PxToMm: the input is echoed back when disconnected.
            res = value;
            err.GetConnectionError();
        }
        return new Tuple<Error, float>(err, res);
    }

    /*!
    * \brief Loads an image in the image manager.
    *
    * \param bmp: Bitmap that will be loaded in the image manager.
    *
    * \return Returns an Error struct. (See method 2.4) The datetime will contain local time and type and text the description of the error that occured inside of the program itself.
    *
    * [Functionality of the function]
    * This function uploads a bitmap inside the image manager of Smart Control.
    *
    * \code
    var tuple1 = AddImage(bmp1);
    var err = tuple1.Item1;
    * \endcode
    */
    public Error AddImage(Bitmap bmp)
    {
        Error err = new Error();

        // AddImage takes no lock itself. The UploadImage(byte[]) it calls locks around the whole
        // request.
        if (IsConnected())
        {
            MemoryStream ms = new MemoryStream();

            bmp.Save(ms, ImageFormat.Bmp);

            ms.Dispose();

            err = UploadImage(ms.GetBuffer());
        }
        else
            err.GetConnectionError();
        return err;
    }

    /*!
    * \brief Create a new layer.
    *
    * \return Returns an Error struct. (See method 2.4) The datetime will contain local time and type and text the description of the error that occured inside of the program itself.
    *
    * [Functionality of the function]
    * This function creates a layer in Smart Control. A layer is an abstration of a group of plies that is put together inside the program. The id value used during the creation of a layer is the number of layer that existed in the whole session. For example if the underlying dxf manager stack have already reached 2 layer formerly, the first layer created will have ID = 3. The ID value of the layer will reset by 0 only when resetDXFManager is used.
    *
    * \code
    SC.NewLayer();
    * \endcode
    */
    public Error NewLayer()
    {

        Error err = new Error();

        if (IsConnected())
        {
            Lock();
            // No payload. Layer ids keep counting until ResetDXFManager.
            _net.SendCode(Codes.SC_NEW_LAYER);
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
            err.GetConnectionError();
        return err;
    }
    
    /*!
    *\brief This function will allow the detection of the principal fiber orientation of a bitmap image
    *
    * \param bmp: Any bitmap that will be analyzed by Smart Control. If custom is selected, the bitmap will be cropped depending on the detection of a shape. If no shape is detected or if the custom setting is not selected default will be applied.
    *
    * \param center_x: The center of the total image taken as disk for objective in Smart Control. Doesn't have any benifit when the custom setting is selected.
    *
    * \param center_y: The center of the total image taken as disk for objective in Smart Control. Doesn't have any benifit when the custom setting is selected.
    *
    * \param radius: The radius of the disk cropped from total image taken as disk for objective in Smart Control. Doesn't have any benifit when the custom setting is selected.
    *
    * \return Tuple containing an Error struct (See method 2.4) and the principal angle found and a bitmap with the total image drawn with the principal angle value.
    *
    * [Functionality of the function]
    * \code
    name = "carbon_video_blured.png";
    var im_pc = LoadPicture(name);
    var tuple1 = FiberOrientation(im_pc, name, 0, 0, 1000);
    var err = tuple1.Item1;
    var val = tuple1.Item2;
    var im_done1 = tuple1.Item3;
    * \endcode
    */
    public Tuple<Error, float, Image> FiberOrientation(Bitmap bmp, string name = " " , int center_x = 800, int center_y = 600, int radius = 600)
    {
        Error err = new Error();
        float angle = 0.0f;
        // Starts as the input bitmap, so a disconnected call returns it unchanged with angle 0.
        Image image = bmp;

        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_FIBORI);

            // The order after the code is name, centre x, centre y, radius, then the image.
            // FiberOrientationAndFOD sends the same layout.
            _net.SendText(name);
            _net.Send(BitConverter.GetBytes(center_x), true);
            _net.Send(BitConverter.GetBytes(center_y), true);
            _net.Send(BitConverter.GetBytes(radius), true);

            UploadImage(bmp);

            error = _net.ReceiveInteger();

            angle = _net.ReceiveFloat();

            image = _net.ReceiveImage();

            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
        {
            err.GetConnectionError();
        }
        return new Tuple<Error, float, Image>(err, angle, image);
    }
    /*!
    *\brief This function will allow the detection of the principal fiber orientation and detection of FOD of a bitmap image
    *
    * \param bmp: Any bitmap that will be analyzed by Smart Control. If custom is selected, the bitmap will be cropped depending on the detection of a shape. If no shape is detected or if the custom setting is not selected default will be applied.
    *
    * \param center_x: The center of the total image taken as disk for objective in Smart Control. Doesn't have any benifit when the custom setting is selected.
    *
    * \param center_y: The center of the total image taken as disk for objective in Smart Control. Doesn't have any benifit when the custom setting is selected.
    *
    * \param radius: The radius of the disk cropped from total image taken as disk for objective in Smart Control. Doesn't have any benifit when the custom setting is selected.
    *
    * \return Tuple containing an Error struct (See method 2.4), the principal angle value found and a boolean that is true when a FOD is found.
    *
    * [Functionality of the function]
    * \code
    var im1 = new Bitmap(800, 700);

    if (File.Exists(chemin_fichier + "/Test_images_entree/fode1.png"))
    {
        im1 = (Bitmap)Image.FromFile(chemin_fichier + "/Test_images_entree/fode1.png");
    }

    var tuple1 = SC.FiberOrientationAndFOD(im1, " ", 400, 300, 200);
    var err = tuple1.Item1;
    var ret = tuple1.Item2;
    var fod = tuple1.Item3;
    * \endcode
    */
    public Tuple<Error, float, Boolean> FiberOrientationAndFOD(Bitmap bmp, string name = " " , int center_x = 800, int center_y = 600, int radius = 600)
    {
        Error err = new Error();
        float angle = 0.0f;
        bool FOD = false;
        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_FIBORIFOD);

            _net.SendText(name);
            _net.Send(BitConverter.GetBytes(center_x), true);
            _net.Send(BitConverter.GetBytes(center_y), true);
            _net.Send(BitConverter.GetBytes(radius), true);

            UploadImage(bmp);

            error = _net.ReceiveInteger();

            angle = _net.ReceiveFloat();

            // Here a boolean FOD flag follows the angle, where FiberOrientation receives an image.
            FOD = _net.ReceiveBoolean();

            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
        {
            err.GetConnectionError();
        }
        return new Tuple<Error, float, Boolean>(err, angle, FOD);
    }
    /*!
    *\brief This function will allow the detection of the principal fiber orientation of a bitmap image inside a cropped shape to fit the feature.
    *
    * \param bmp: Any bitmap that will be analyzed by Smart Control
    *
    * \return Tuple containing an Error struct (See method 2.4), a principal angle value and an overlapped image of the initial bitmap with the principal angle.
    *
    * [Functionality of the function]
    * This function will perform a classic fiber orientation detection in a shape that was cropped only if crop process is applied previously to the image.
    *
    * \code
    var t = SC.LocalFiberOrientation(bmp_temp);
    var err = t.Item1;
    var angle = t.Item2;
    var result_image = t.Item3;
    * \endcode
    */
    public Tuple<Error, float, Image> LocalFiberOrientation(Bitmap bmp)
    {
        Error err = new Error();
        Image image = bmp;
        float angle = 0.0f;
        if (IsConnected())
        {
            Lock();
            // No name or disk parameters here. Only the image follows the code.
            _net.SendCode(Codes.SC_FIBORILOCAL);

            UploadImage(bmp);

            error = _net.ReceiveInteger();

            angle = _net.ReceiveFloat();

            image = _net.ReceiveImage();

            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
        {
            err.GetConnectionError();
        }
        return new Tuple<Error, float, Image>(err, angle, image);
    }
	/*!
    * \brief Request the ply detection output image after a layer ply detection. 
    *
    * \return An empty 1x1 bitmap; the image itself is not downloaded by this method.
    *
    * [Functionality of the function]
    * Sends the download request for the ply detection image to Smart Control.
    *
    * \code
    var tuple = StopAcquisition();
    var err = tuple.Item1;
    var image = tuple.Item3;

    var plies = tuple.Item2;
    image_affichage = GetPliesDetectionImage();
    * \endcode
    */
    public Image GetPliesDetectionImage()
    {
        // Only sends the request. Nothing is read back, and the returned 1x1 bitmap is always
        // blank.
        Lock();
        _net.SendCode(Codes.SC_DOWNLOAD_PLY_DETECTION_IMAGE);
        Unlock();
        return new Bitmap(1, 1);
    }
    /*!
    * \brief Download the ply detection output image after a stacking ply detection.
    *
    * \return Tuple containing an Error struct (See method 2.4) and a bitmap containing the result of a stacking ply detection.
    *
    * [Functionality of the function]
    * Using this method without using GetStackingPlies, before it will raise an error.
    *
    * \code
    SC.GetStackingPlies();
    var tuple0 = SC.GetDXFImage();
    var err = tuple0.Item1;
    var image = tuple0.Item2;
    * \endcode
    */
    public Tuple<Error, Image> GetDXFImage(string name = "ALL")
    {
        Error err = new Error();
        Image image = new Bitmap(1,1);
        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_DOWNLOAD_DXF_IMAGE);
            
            // The default name "ALL" is sent as given.
            _net.SendText(name);
            
            error = _net.ReceiveInteger();

            image = _net.ReceiveImage();

            if (error != 0)
                err = GetError(error, false);

            Unlock();
        }
        else
        {
            err.GetConnectionError();
        }
        return new Tuple<Error, Image>(err, image);
    }

    /*!
    * \brief Download the informations of the plies inside a DXF.
    *
    * \return Tuple containing an Error struct (See method 2.4), an array of ply. [ply.h](html/structPly.html) is provided for furter information on how to access the values.
    *
    * [Functionality of the function]
    * Using this method without using ReadDXF  will result in an empty array. This function allow the developer to access the raw result of the ply detection step.
    *
    * \code
    var t = SC.GetStackingPlies();
    var err = t.Item1;
    var plies = t.Item2;
    \endcode
    */
    public Tuple<Error, Ply[]> GetStackingPlies()
    {
        Error err = new Error();
        Ply[] plies = new Ply[0];
        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_GET_STACKING_PLIES);
            // The list request and the size request go back to back before any reply is read. The
            // count comes first, then each ply's fields, then the status integer.
            _net.SendCode(Codes.SC_SIZE_REQUEST);
            int size = _net.ReceiveInteger();
            // A size of 0 gives an empty array and skips the loop. A negative size makes the array
            // allocation throw with the lock still held.
            plies = new Ply[size];
            for (int ind = 0; ind < size; ind++)
            {
                // Fields are written in place on the array elements, which relies on Ply being a
                // value type. The order name, x, y, angle, fiber_orientation must match what Smart
                // Control sends.
                plies[ind].name = _net.ReceiveString();
                plies[ind].position.x = _net.ReceiveFloat();
                plies[ind].position.y = _net.ReceiveFloat();
                plies[ind].position.angle = _net.ReceiveFloat();
                plies[ind].fiber_orientation = _net.ReceiveFloat();
            }

            error = _net.ReceiveInteger();

            if (error != 0)
                err = GetError(error, false);
            
            Unlock();
        }
        else
        {
            err.GetConnectionError();
        }

        return new Tuple<Error, Ply[]>(err, plies);

    }


    /*!
    * \brief Requests and returns the plies detected in a single image based on highly contrasted image
    *
    * \param highly_contrasted_image: A highly contrasted image that will be analyzed by Smart Control
    *
    * \return Tuple containing an Error struct (See method 2.4), an array of Ply informations [ply.h](html/structPly.html) is provided for furter information on how to access the values and a bitmap containing the plies that have been detected.
    *
    * [Functionality of the function]
    * Using this method will retrieve the ply that were detected by the program. The shooting position doesn't need to be calculated in order to use this function.
    *
    * \code
    var tuple1 = SC.OneShotDetectionPly(bmp3);
    var err = tuple1.Item1;
    var plies = tuple1.Item2;
    var im = tuple1.Item3;
    im.Save("res_detection2.bmp");
    * \endcode
    */
    public Tuple<Error, Ply[], Image> OneShotDetectionPly(Bitmap highly_contrasted_image)
    {
        Error err = new Error();
        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_ONE_SHOT_PLIES_DETECTION);
            
            // Smart Control first answers with a single byte. SC_ERROR means no calibration exists
            // and nothing else follows. SC_UPLOAD means it is waiting for the image.
            byte ret = _net.ReceiveByte();
            
            if(ret == Codes.SC_ERROR)
            {
                MessageBox.Show("You should calibrate before using OneShotDetectionPly.");
                // Keeps the datetime of the fresh Error and sets the type and text locally; no
                // GetError round trip is made on this path.
                err = new Error(err.datetime, "ERROR", "You should calibrate before using OneShotDetectionPly.");
            } 
            else if(ret == Codes.SC_UPLOAD)
            {
                UploadImage(highly_contrasted_image);

                // Here the processed image comes before the ply list, unlike most requests where
                // the status integer comes first.
                Image image = _net.ReceiveImage();

                _net.SendCode(Codes.SC_SIZE_REQUEST);
                
                int size = _net.ReceiveInteger();
                
                // Same per-ply layout as GetStackingPlies and GetDetectedPlies.
                Ply[] plies = new Ply[size];
                
                for (int ind = 0; ind < size; ind++)
                {
                    plies[ind].name = _net.ReceiveString();
                    plies[ind].position.x = _net.ReceiveFloat();
                    plies[ind].position.y = _net.ReceiveFloat();
                    plies[ind].position.angle = _net.ReceiveFloat();
                    plies[ind].fiber_orientation = _net.ReceiveFloat();
                }

                error = _net.ReceiveInteger();

                if (error != 0)
                    err = GetError(error, false);

                // This branch unlocks and returns itself. The Unlock after the if/else covers the
                // SC_ERROR byte and any other byte, which leave an empty ply array and a 1x1
                // bitmap.
                Unlock();

                return new Tuple<Error, Ply[], Image>(err,plies, image);
            }
            Unlock();

        }

        else
            err.GetConnectionError();

        return new Tuple<Error, Ply[], Image>(err, new Ply[0], new Bitmap(1, 1));
    }
	/*!
    * \brief Download the informations of the plies detected digitally.
    *
    * \return Tuple containing an Error struct (See method 2.4) and an array of ply. [ply.h](html/structPly.html) is provided for furter information on how to access the values.
    *
    * [Functionality of the function]
    * Using this method without a previous ply detection will result in an empty array. This function allow the developer to access the raw result of the ply detection step.
    *
    * \code
    var t = GetDetectedPlies();
    var err = t.Item1;
    var plies = t.Item2;

    var ply_1_c = plies[0];

    float x = ply_1_c.position.x;

    float y = ply_1_c.position.y;

    float angle = ply_1_c.position.angle;

    float fiber_orientation = ply_1_c.fiber_orientation;

    string NomPly = ply_1_c.name;

    string NomCalque = ply_1_c.layer.name;

    int calque_id = ply_1_c.layer.id;
    * \endcode
    */
    public Tuple<Error, Ply[]> GetDetectedPlies()
    {
        Error err = new Error();
        Ply[] plies = new Ply[0];
        if(IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_GET_DETECTED_PLIES);
            // Same two-code request and reply layout as GetStackingPlies.
            _net.SendCode(Codes.SC_SIZE_REQUEST);
            int size = _net.ReceiveInteger();
            plies = new Ply[size];
            for (int ind = 0; ind < size; ind++)
            {
                plies[ind].name = _net.ReceiveString();
                plies[ind].position.x = _net.ReceiveFloat();
                plies[ind].position.y = _net.ReceiveFloat();
                plies[ind].position.angle = _net.ReceiveFloat();
                plies[ind].fiber_orientation = _net.ReceiveFloat();
            }

            error = _net.ReceiveInteger();

            if (error != 0)
                err = GetError(error, false);

            Unlock();
        }

        else
        {
            err.GetConnectionError();
        }

        return new Tuple<Error, Ply[]>(err, plies);
    }	/*!
    * \brief Get the number of shooting positions for each layer.
    *
    * \param view_width: The width size used to overlap image pieces to create 1 stitched image [Default = 115]
    *
    * \param view_height: The height size used to overlap image pieces to create 1 stitched image [Default = 80]
    *
     * \param overlapping_area: The area size where image will be overlaping one upon another when multiple pieces of images are stitched together [Default = 4600]
    *
    * \return Tuple containing an Error struct (See method 2.4) and a dictionnary containing the name of the layer with associated shooting positions [position.h](html/structPosition.html) is provided for furter information on how to access the values. The shooting positions are in pixels.
    *
    * [Functionality of the function]
    * The function return a special dictionnary. In this dictionnary, each key consist of a string with the layer name, also the object associated with each key is a list of shooting positions (object Position from position.h). The minimum value of the parmeters are based on the current objective perspective : internal calibration needs to be near 2 pixels per micrometer. For example, if you use a 5x objective, internal calibration with common camera will result into 3 pixels per micrometer. So considering Overlapping, width and height should be superior to:
	*
	*		A. 35mm / (2 pixels / micrometers) * 2600 * 1000 (minimum value for width)
	*
	* 	B. 25mm / (2 pixels / micrometers) * 1900 * 1000 (minimum value for height)
	*
	* so width = 46000 x height 35550
	*
	* A 10x objective (internal : 5-7 pixels / micrometers) will have this minimal value:
	*
	*  5pixels / micrometers * 7pixels / micrometers * size^2 ~= overlaping area
	*
	* The shooting positions can be sent to a microscope or used independently from SC to acquire images based on a complex layup information that we can allow you to process as well. For longer vertical and horizontal tearing, use higher value of 2600 and 1900 to compensate.
    *
    * \code
    int vw = 0, vh = 0, oa = 0;

    var t1 = SC.GetShootingPositions();

    var err = t1.Item1;

    var positions = t1.Item2;

    p0 = positions["Part1-1-1_rd1_Thickness3_PLT0"][0];

    p1 = positions["Part1-1-1_rd1_Thickness3_PLT0"][1];
    * \endcode
    */
    public Tuple<Error, Dictionary<string, Position[]>> GetShootingPositions(int view_width = 115, int view_height = 80, int overlapping_area = 4600)
    {
        Error err = new Error();
        Dictionary<string, Position[]> positions = new Dictionary<string, Position[]>();
        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_GET_SHOOTING_POSITIONS);
            _net.Send(BitConverter.GetBytes(view_width), true);
            _net.Send(BitConverter.GetBytes(view_height), true);
            _net.Send(BitConverter.GetBytes(overlapping_area), true);
            // One size request for the layer count, then one more per layer before its positions.
            _net.SendCode(Codes.SC_SIZE_REQUEST);
            int nb = _net.ReceiveInteger();
            for (int i = 0; i < nb; i++)
            {
                _net.SendCode(Codes.SC_SIZE_REQUEST);
                int size = _net.ReceiveInteger();
                Position[] layer_positions = new Position[size];
                for (int j = 0; j < size; j++)
                {
                    layer_positions[j].x = _net.ReceiveFloat();
                    layer_positions[j].y = _net.ReceiveFloat();
                }
                // The layer name arrives after that layer's positions, so the array is filled
                // before its key is known. A repeated name overwrites the earlier entry.
                positions[_net.ReceiveString()] = layer_positions;
            }
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }

        else
        {
            err.GetConnectionError();
        }

        return new Tuple<Error, Dictionary<string, Position[]>>(err, positions);
    }

    /*!
    * \brief Loads a FOD free image to start the fod_detection process
    *
    * \param name: The name that will be used to represent the picture.
    *
    * \param bmp: FOD free reference image .
    *
    * \return Tuple containing an Error struct (See method 2.4).
    *
    * [Functionality of the function]
    * This functions require an integer image. The FOD detection process require a reference image that doesn't have any FOD on it.
    *
    * \code
    var tuple0 = SC.AddReference(" ", bmp_ref3);
    var err = tuple0.Item1;
    * \endcode
    */
    public Error AddReference(string name, Bitmap bmp)
    {
        Error err = new Error();
        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_FOD_REF);
            // The name goes before the image. AddGapReference uses the same layout with
            // SC_GAP_REF.
            _net.SendText(name);
            UploadImage(bmp);
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
        {
            err.GetConnectionError();
        }
        return err;
    }
    /*!
    * \brief Add an image that shows the gap between two layers of fiber.
    *
    * \param name: The name that will be used to represent the picture [OPTIONAL]
    *
    * \param bmp: One layer without any plies under it with a black background.
    *
    * \return Tuple containing an Error struct (See method 2.4).
    *
    * [Functionality of the function]
    * This functions require an integer image. The gap detection process require a reference image taken on the top of a stack of fibers, over a black layer.
    *
    * \code
    AddGapReference(" ", bmp1);
    * \endcode
    */
    public Error AddGapReference(string name, Bitmap bmp)
    {
        Error err = new Error();
        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_GAP_REF);
            _net.SendText(name);
            UploadImage(bmp);
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
        {
            err.GetConnectionError();
        }
        return err;
    }
    /*!
    * \brief Analyzes an image using the loaded reference (from AddReference) and return a boolean stating that the detection method found some FOD.
    *
    * \param name: The name of the image analyzed.
    *
    * \param bmp: any image that will be analyzed
    *
    * \return Tuple containing an Error struct (See method 2.4).
    *
    * [Functionality of the function]
    * Either return an error in the tuple (enum error code) or the boolean of the detection method. If the boolean return value is true, that mean there is present a detected FOD (Foreign Object Debris) in the image analyzed
    *
    * \code
    var tuple00 = SC.DetectFOD("", bmp_ref);
    var err = tuple00.Item1;
    var FOD = tuple00.Item2;
    * \endcode
    */
    public Tuple<Error, bool, Image> DetectFOD(string name, Bitmap bmp)
    {
        Error err = new Error();
        Image image = bmp;
        bool fod = false;

            if (IsConnected())
            {
                Lock();
                _net.SendCode(Codes.SC_DETECT_FOD);

                _net.SendText(name);

                UploadImage(bmp);

                error = _net.ReceiveInteger();
                
                int fod_detected = _net.ReceiveInteger();
                
                fod = false;
                
                // Any nonzero value counts as a detection, not just 1.
                if (fod_detected != 0)
                    fod = true;
                
                // The result image is read even when the status is nonzero, because Smart Control
                // sends it either way. Skipping it would leave its bytes in the stream.
                image = _net.ReceiveImage();

                if(error != 0)
                    err = GetError(error, false);

                    Unlock();
            }
            else
                err.GetConnectionError();

        return new Tuple<Error, bool, Image>(err, fod, image);
}

    /*!
    * \brief Analyzes four images using the loaded reference (from AddGapReference) and return the measured gap width.
    *
    * \param name:
    *
    * \param bmp1: first image under microscope.
    *
    * \param bmp2: second image under microscope.
    *
    * \param bmp3: third image under microscope.
    *
    * \param bmp4: fourth image under microscope.
    *
    * \return Tuple containing an Error struct (See method 2.4), the measured gaps and a result image.
    *
    * [Functionality of the function]
    * Either return an error in the tuple (enum error code) or return the measured gap.
    *
    * \code
    var tuple0 = SC.GetGap(" ", bmp1, bmp2, bmp3, bmp4);
    var err = tuple0.Item1;
	gap_mesure = tuple0.Item2;
    * \endcode
    */
    public Tuple<Error, float[], Image> GetGap(string name, Bitmap bmp1, Bitmap bmp2, Bitmap bmp3, Bitmap bmp4)
    {
        Error err = new Error();
        float[] gap = new float[0];
        Image image = bmp1;

        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_MEASURE_GAP);

            _net.SendText(name);

            // The four images go in argument order. Edges uses the same order.
            UploadImage(bmp1);
            
            UploadImage(bmp2);
            
            UploadImage(bmp3);
            
            UploadImage(bmp4);

            error = _net.ReceiveInteger();

            byte[] data = _net.ReceiveData();

            // Gaps arrive as raw bytes, four per float. For example, 12 bytes give 3 values read
            // at offsets 0, 4 and 8. One to three trailing bytes are ignored, and an empty block
            // gives an empty array.
            gap = new float[data.Length/4];

            for (int i = 0; i < data.Length/4; i++)
                gap[i] = BitConverter.ToSingle(data, i * 4);

            image = _net.ReceiveImage();

            if (error != 0)
                    err = GetError(error, false);

            Unlock();
        }
        else
            err.GetConnectionError();

        return new Tuple<Error, float[], Image>(err, gap, image);
    }
    /*!
    * \brief Analyzes four images and return the measured edge distances.
    *
    * \param name:
    *
    * \param bmp1: first image under microscope.
    *
    * \param bmp2: second image under microscope.
    *
    * \param bmp3: third image under microscope.
    *
    * \param bmp4: fourth image under microscope.
    *
    * \return Tuple containing an Error struct (See method 2.4), the edge distances with reference and the edge distances without reference.
    *
    * [Functionality of the function]
    * Either return an error in the tuple (enum error code) or return the measured edge distances.
    *
    * \code
    var tuple0 = SC.Edges(" ", bmp1, bmp2, bmp3, bmp4);
    var err = tuple0.Item1;
	edges_with_ref = tuple0.Item2;
	edges_without_ref = tuple0.Item3;
    * \endcode
    */
    public Tuple<Error, float[], float[]> Edges(string name, Bitmap bmp1, Bitmap bmp2, Bitmap bmp3, Bitmap bmp4)
    {
        Error err = new Error();
        float[] edges_distance_with_ref = new float[0];
        float[] edges_distance_without_ref = new float[0];

        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_MEASURE_EDGES);

            _net.SendText(name);

            UploadImage(bmp1);
            
            UploadImage(bmp2);
            
            UploadImage(bmp3);
            
            UploadImage(bmp4);

            error = _net.ReceiveInteger();

            // Two length-prefixed blocks follow the status integer, with the with-reference
            // distances first. Each block is split into four-byte floats as in GetGap.
            byte[] data = _net.ReceiveData();

            edges_distance_with_ref = new float[data.Length/4];

            for (int i = 0; i < data.Length/4; i++)
                edges_distance_with_ref[i] = BitConverter.ToSingle(data, i * 4);


            byte[] data2 = _net.ReceiveData();

            edges_distance_without_ref = new float[data2.Length/4];

            for (int i = 0; i < data2.Length/4; i++)
                edges_distance_without_ref[i] = BitConverter.ToSingle(data2, i * 4);



            if (error != 0)
                err = GetError(error, false);

            Unlock();
        }
        else
            err.GetConnectionError();

        return new Tuple<Error, float[], float[]>(err, edges_distance_with_ref, edges_distance_without_ref);
    }

    /*!
    *\brief Request to start the gap server to process image.
    *
    * [Functionality of the function]
    * This function can be used to start the gap_server present in the standard installation of Smart Control. After that the server is started, the user can use SendImageToGapServer to send to the server images to be analyzed.
    */
    public void StartGapServer()
    {
        // Starts gap_server.py from the current working directory in a command window that stays
        // open. It does not wait for the server to listen.
        Process.Start("cmd.exe", "/k python gap_server.py");
    }

    /*!
    *\brief Request to start the edges server to process image.
    *
    * [Functionality of the function]
    * This function can be used to start the edges server present in the standard installation of Smart Control. This server is isolated and need only image to work on it. After that the server is started, the user can use SendImageToEdgesServer to send to the server images to be analyzed.
    */
    public void StartEdgesServer()
    {
        // Same as StartGapServer but for edges_server.py. It returns as soon as the process is
        // started.
        Process.Start("cmd.exe", "/k python edges_server.py");
    }

    /*!
    *\brief Send images to the gap server to process them.
    *
    * \param im1: Any image to be analyzed
    *
    * \param im2: Another image used as reference for differential analysis
    *
    * \return Return the image with modification caused by the prefered server.
    *
    * [Functionality of the function]
    * A very important point of this function is that the gap server need to be started before using it. If an error occur on the server or if the StartGapServer function is not used before, this method will raise an exception and you need to create a new SmartControl object.
    * 
    * \code
    if (File.Exists("gap_back_white.png"))
    {
        im2 = (Bitmap)SmartControl.LoadPicture("gap_back_white.png");
    }

    if (File.Exists("gap_back_black.png"))
    {
        im1 = (Bitmap)SmartControl.LoadPicture("gap_back_black.png");
    }

    var result = SmartControl.SendImageToGapServer(im1, im2);

    result.Save("./gap_out_check.png");
    * \endcode
    */
    public Image SendImageToGapServer(Image im1, Image im2)
    {
        Image result;
        // A result left over from an earlier request is deleted first, so the wait below only ends
        // on a file written for this request. The relative path resolves against the current
        // working directory.
        File.Delete("out.png");
        // Each image is sent on its own short-lived connection to port 12345, in a fixed order:
        // im1 first, then im2.
        using (TcpClient client = new TcpClient("localhost", 12345))
        {
            using ( MemoryStream m = new MemoryStream() )
            {
                // Encoded as JPEG, so the server receives a lossy copy rather than the original
                // pixels.
                im1.Save(m, ImageFormat.Jpeg);
                byte[] data = m.GetBuffer();
                client.GetStream().Write(data, 0, data.Length);
                m.Dispose();
            }
        }
        using (TcpClient client = new TcpClient("localhost", 12345))
        {
            using (MemoryStream m = new MemoryStream())
            {
                im2.Save(m, ImageFormat.Jpeg);
                byte[] data = m.GetBuffer();
                client.GetStream().Write(data, 0, data.Length);
                m.Dispose();
            }
        }

        // Polls every 200 ms for at most 10000 ms, which is 50 checks. If the file still does not
        // exist, opening it below throws.
        for (int waited = 0; !File.Exists("out.png") && waited < 10000; waited += 200)
            Thread.Sleep(200);

        // The bitmap is copied and the file-backed one disposed right away. GDI+ keeps a file open
        // for as long as a bitmap loaded from it exists, and releasing it lets the next call
        // delete out.png.
        using (Bitmap inter = new Bitmap("out.png"))
        {
            result = new Bitmap(inter);
        }

        return result;
    }
    /*!
    *\brief Send images to the edges server to process them.
    *
    * \param im: Any image to be analyzed
    *
    * \param im_ref: Image used as reference for differential analysis
    *
    * \param im_back: Background image
    *
    * \return Return the image with modification caused by the prefered server.
    *
    * [Functionality of the function]
    * A very important point of this function is that the edges server need to be started before using it. If an error occur on the server or if the StartEdgesServer function is not used before, this method will raise an exception and you need to create a new SmartControl object.
    * 
    * \code
    var result = SmartControl.SendImageToEdgesServer(im, im_ref, im_back);

    result.Save("./edges_out_check.png");
    * \endcode
    */
    public Image SendImageToEdgesServer(Image im, Image im_ref, Image im_back)
    {
        Image result;
        File.Delete("out.png");
        // The edges server uses port 12346. It expects three separate connections in the order
        // image, reference, background.
        using (TcpClient client = new TcpClient("localhost", 12346))
        {
            using (MemoryStream m = new MemoryStream())
            {
                im.Save(m, ImageFormat.Jpeg);
                byte[] data = m.GetBuffer();
                client.GetStream().Write(data, 0, data.Length);
                m.Dispose();
            }
        }
        using (TcpClient client = new TcpClient("localhost", 12346))
        {
            using (MemoryStream m = new MemoryStream())
            {
                im_ref.Save(m, ImageFormat.Jpeg);
                byte[] data = m.GetBuffer();
                client.GetStream().Write(data, 0, data.Length);
                m.Dispose();
            }
        }
        using (TcpClient client = new TcpClient("localhost", 12346))
        {
            using (MemoryStream m = new MemoryStream())
            {
                im_back.Save(m, ImageFormat.Jpeg);
                byte[] data = m.GetBuffer();
                client.GetStream().Write(data, 0, data.Length);
                m.Dispose();
            }
        }

        // Same 200 ms polling for at most 10000 ms as SendImageToGapServer, on the same out.png.
        for (int waited = 0; !File.Exists("out.png") && waited < 10000; waited += 200)
            Thread.Sleep(200);

        using (Bitmap inter = new Bitmap("out.png"))
        {
            result = new Bitmap(inter);
        }

        return result;
    }

    /*!
    * \brief Request to perform a stitch with images in a folder.
    *
    * \param path: the path of the folder containing the images. The images in this folder must be have the structure described in the Smart_Control::shooting::Duplicator class.
    *
    * \return Returns a tuple containing an error, layers and a stitched image report.
    *
    * [Functionality of the function]
    * This function will make use of all the layers name and numbers present in the image folder.
    *
    * \code
    var t = SC.StitchFolder("IMAGESBASE_TEST")
    var err = t.Item1;
    var layers = t.Item2;
    var im = t.Item3;
    \endcode
    */
    public Tuple<Error, Layer[], Image> StitchFolder(string path)
    {
        Error err = new Error();
        Image im = new Bitmap(1, 1);
        Layer[] layers = new Layer [0];
        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_STITCH_FOLDER);

            // The folder path is sent as text and read on Smart Control's side, not by this
            // process.
            _net.SendText(path);

            error = _net.ReceiveInteger();

            // Same sequence as StopAcquisition: status, report, image. GetReport(true) may copy
            // its own status into error when this one was 0, so the check below sees either code.
            layers = GetReport(true).Item2;
            im = _net.ReceiveImage();
            if (error != 0)
                    err = GetError(error, false);

            Unlock();
        }

        else
            err.GetConnectionError();
        return new Tuple<Error, Layer[], Image>(err, layers, im);
    }

    /*!
    * \brief Request to perform a stitch layer after using SC functions like: LoadImage.
    *
    * \return Returns a tuple containing an error and a stitched image.
    *
    * [Functionality of the function]
    * Take all images inside the ImageManager of SC and create one stitched image that contain all the plies detected in wich layer is present in the image itself.
    *
    * \code
    var t = SC.StitchLayer()
    var err = t.Item1;
    var im = t.Item2;
    im.Save(path_res);
    * \endcode
    */
    public Tuple<Error, Image> StitchLayer()
    {
        Error err = new Error();
        Image im = new Bitmap(1, 1);

        if (IsConnected())
        {
            Lock();
            // No payload. The reply is status, then the stitched image.
            _net.SendCode(Codes.SC_STITCH_LAYER);

            error = _net.ReceiveInteger();

            im = _net.ReceiveImage();

            if (error != 0)
                    err = GetError(error, false);

            Unlock();
        }

        else
            err.GetConnectionError();

        return new Tuple<Error, Image>(err, im);
    }

    /// <summary>
    /// Stand-alone upload. It sends SC_UPLOAD, locks itself and reads its own status, so it must
    /// never be called while the lock is held.
    /// </summary>
    private Error UploadImage(byte[] data)
    {
        Error err = new Error();
        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_UPLOAD);
            _net.UploadImage(data);
            error = _net.ReceiveInteger();
            if (error != 0)
                    err = GetError(error, false);

            Unlock();
        }
        else
            err.GetConnectionError();
        return err;
    }

/*!
    * \brief Get a tuple containing a report. This report contain all the necessary informations to identify the plies and their location in a image.
    *
    * \param acquisition: true or false. This parameters contain the knowledge if the function is used during an acquisition or after an acquisition. It change the way of fetching data from SC.
    *
    * \return Returns a tuple containing an error and the report of the acquisition. Here is an example of the format of the report:
    *
    * \p Acquisition object report: {Layer reference 1 / Layer reference 2 / Layer reference 3} {Layer matched 1/ Layer matched 2/ Layer matched 3/} x ?
    *
    * In this example, the ? connotate that this report can be divided in N number of acquisition. The report is divided for each layer statement in the dxf, they also get attributed an id. So on each layer, a report is generated for each ply in the layer. The Reference layer is the layer loaded from the dxf. The matched layer is the ply found inside the image acquired. The functions that will show you more informations to proceed with such report will be: FiberOrientation, DetectFOD, local_fiber_orientation, GetGap.
    *
    * \p Layer object report: Layer_0_id (0) {Ply reference_1 / Ply reference_2 / Ply reference_3} {Ply matched_1 / Ply matched_2 / Ply matched_3 } + Layer_1_id(1) ...
    *
    * \p Ply object report: Ply reference_1 (name, fiber_orientation, fiber local orientation, contour, position) / Ply matched_1 (name, fiber orientation, fiber local orientation, fiber local standard deviation, contour, position, optimal position, similarity score).
    *
    * \code
    var t = sc.GetReport(false);
	var error = t.Item1;
	var layers = t.Item2;
	\endcode
    */

    public Tuple<Error, Layer[]> GetReport(bool acquisition = false)
    {
        Error err = new Error();
        Layer[] layers = new Layer[0];
        // With acquisition true, the report is read straight from the reply already in progress.
        // No request code is sent, no lock is taken and the connection is not checked, so only a
        // method holding the lock may call it this way. StitchFolder and StopAcquisition do.
        if (!acquisition)
        {
            if (IsConnected())
            {
                Lock();
                // A size request for the layer count is sent right after the report code, then one
                // per layer.
                _net.SendCode(Codes.SC_GET_REPORT);

                _net.SendCode(Codes.SC_SIZE_REQUEST);

                int layersize = _net.ReceiveInteger();
                layers = new Layer[layersize];
                for (int i = 0; i < layersize; i++)
                {
                    _net.SendCode(Codes.SC_SIZE_REQUEST);

                    int size = _net.ReceiveInteger();
                    // Layer ids are the zero-based position in the reply, assigned here, not a
                    // value received from Smart Control.
                    layers[i].id = i;
                    layers[i].plies = new Report_Ply[size];
                    // Fields are read in exactly the order Smart Control writes them: orientation,
                    // two arrays, fod flag, contour, position, name, matched ply, then the four
                    // statistics. Reordering, adding or removing a read shifts every later value
                    // in the stream.
                    for (int j = 0; j < size; j++)
                    {
                        layers[i].plies[j].fiber_orientation = _net.ReceiveFloat();

                        layers[i].plies[j].fiber_local_orientation = _net.ReceiveArray();

                        layers[i].plies[j].fiber_local_orientation_std = _net.ReceiveArray();

                        layers[i].plies[j].fod = _net.ReceiveBoolean();

                        layers[i].plies[j].contour = _net.ReceiveArray();

                        layers[i].plies[j].position.x = _net.ReceiveFloat();

                        layers[i].plies[j].position.y = _net.ReceiveFloat();

                        layers[i].plies[j].position.angle = _net.ReceiveFloat();

                        layers[i].plies[j].name = _net.ReceiveString();

                        layers[i].plies[j].matched_ply.position.x = _net.ReceiveFloat();

                        layers[i].plies[j].matched_ply.position.y = _net.ReceiveFloat();

                        layers[i].plies[j].matched_ply.position.angle = _net.ReceiveFloat();

                        layers[i].plies[j].matched_ply.matching_score = _net.ReceiveFloat();

                        layers[i].plies[j].matched_ply.contour = _net.ReceiveArray();

                        layers[i].plies[j].stat.ten_percent_error = _net.ReceiveFloat();

                         layers[i].plies[j].stat.mean_error = _net.ReceiveFloat();

                         layers[i].plies[j].stat.median_error = _net.ReceiveFloat();

                         layers[i].plies[j].stat.standard_deviation = _net.ReceiveFloat();
                    }
                }
                // Closes the report reply. It must be read before Unlock so the next request
                // starts clean.
                error = _net.ReceiveInteger();

                if (error != 0)
                    err = GetError(error, false);

                Unlock();
            }

            else
                err.GetConnectionError();
        }
        else
        {
            // Same layout as the locked branch. The two loops must be changed together.
            _net.SendCode(Codes.SC_SIZE_REQUEST);

            int layersize = _net.ReceiveInteger();
            layers = new Layer[layersize];
            for (int i = 0; i < layersize; i++)
            {
                _net.SendCode(Codes.SC_SIZE_REQUEST);

                int size = _net.ReceiveInteger();
                layers[i].id = i;
                layers[i].plies = new Report_Ply[size];
                for (int j = 0; j < size; j++)
                {
                    layers[i].plies[j].fiber_orientation = _net.ReceiveFloat();

                    layers[i].plies[j].fiber_local_orientation = _net.ReceiveArray();

                    layers[i].plies[j].fiber_local_orientation_std = _net.ReceiveArray();

                    layers[i].plies[j].fod = _net.ReceiveBoolean();

                    layers[i].plies[j].contour = _net.ReceiveArray();

                    layers[i].plies[j].position.x = _net.ReceiveFloat();

                    layers[i].plies[j].position.y = _net.ReceiveFloat();

                    layers[i].plies[j].position.angle = _net.ReceiveFloat();

                    layers[i].plies[j].name = _net.ReceiveString();

                    layers[i].plies[j].matched_ply.position.x = _net.ReceiveFloat();

                    layers[i].plies[j].matched_ply.position.y = _net.ReceiveFloat();

                    layers[i].plies[j].matched_ply.position.angle = _net.ReceiveFloat();

                    layers[i].plies[j].matched_ply.matching_score = _net.ReceiveFloat();

                    layers[i].plies[j].matched_ply.contour = _net.ReceiveArray();

                    layers[i].plies[j].stat.ten_percent_error = _net.ReceiveFloat();

                     layers[i].plies[j].stat.mean_error = _net.ReceiveFloat();

                     layers[i].plies[j].stat.median_error = _net.ReceiveFloat();

                     layers[i].plies[j].stat.standard_deviation = _net.ReceiveFloat();
                }
            }
            // Both branches end the report with a status integer. Here it is always consumed, but
            // it only replaces error when the calling request left error at 0. The returned err is
            // always empty in this branch; the caller builds the Error itself.
            int report_error = _net.ReceiveInteger();
            if (error == 0) // error holds the code of the acquisition or stitch that sent this report
                error = report_error;
        }
        return new Tuple<Error, Layer[]>(err, layers);
    }

    /*!
    * \brief Request to stop an acquisition
    *
    * \return return a tuple containing an error, a report and an image. See GetReport for further details on the report.
    *
    * [Functionality of the function]
    * This function end an acquisition
    *
    * \code
    var t = sc.StopAcquisition();
	var error = t.Item1;
	var image = t.Item3;

	var plies = t.Item2;
	* \endcode
    */
    public Tuple<Error, Layer[], Image> StopAcquisition()
    {
        Error err = new Error();
        Image im = new Bitmap(1, 1);
        Layer[] layers = new Layer[0];
        if (IsConnected())
        {
            Lock();

            // Ends the acquisition. The reply carries status, report and image.
            _net.SendCode(Codes.SC_STOP_CAMERA_ACQUISITION);

            error = _net.ReceiveInteger();

            // The reply is the status integer, then the report, then the image. The report must be
            // read before ReceiveImage, or the image reader would start on report bytes.
            layers = GetReport(true).Item2;

            im = _net.ReceiveImage();

            if (error != 0)
                    err = GetError(error, false);

            Unlock();
        }
        else
            err.GetConnectionError();
        return new Tuple<Error, Layer[], Image>(err, layers, im);
    }

    /*!
    * \brief Start an acquisition
    *
    * \return Return an Error struct (See method 2.4).
    *
    * [Functionality of the function]
    * Once started, the camera will start going where the shooting position is and start digitalizing. Once done going over all shooting positions the camera will stop and the plies detection and fiber detection will be handled in a background thread. You can interrupt this process by using StopAcquisition(). Normally using acquisition needs to use Metrology: ActivateMetrology must be used in SC and Calibrate must have been used before. Metrology requires you to have a calibration plate to properly proceed with the Plies registration and fiber orientation. Use StopAcquisition to retrieve all the results.
    *
    * \code
    var err = SC.StartAcquisition();
    var tl1 = SC.StopAcquisition();
    err = tl1.Item1;
    var layers = tl1.Item2;
    var im = tl1.Item3;
    im.Save("stack_result_v2.bmp");
    \endcode
    */
    public Error StartAcquisition()
    {
        Error err = new Error();
        if (IsConnected())
        {
            Lock();
            // Only a status integer comes back.
            _net.SendCode(Codes.SC_START_CAMERA_ACQUISITION);

            error = _net.ReceiveInteger();

            if (error != 0)
                    err = GetError(error, false);

            Unlock();
        }
        else
            err.GetConnectionError();
        return err;
    }

    /*!
    * \brief Request the latest image of the camera shooting process
    *
    * \return a tuple containing an error and the image result.
    *
    * [Functionality of the function]
    * This function is used during an acquisiton process to retrieve the latest image taken by the camera
    *
    * \code
    var tl1 = SC.AcquisitionImage();
    err = tl1.Item1;
    var im = tl1.Item2;
    im.Save("stack_result_v2.bmp");
    \endcode
    */
    public Tuple<Error, Image> AcquisitionImage()
    {
        Error err = new Error();
        // Blank 960x720 placeholder, returned unchanged when not connected.
        Image im = new Bitmap(960,720);
        if (IsConnected())
        {
            Lock();
            // Status comes first, then the current frame.
            _net.SendCode(Codes.SC_CURRENT_IMAGE);
            error = _net.ReceiveInteger();
            im = _net.ReceiveImage();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
            err.GetConnectionError();
        return new Tuple<Error, Image>(err, im);
    }
    /*!
    * \brief Request the details (datetime, type and text) of an error from Smart Control.
    *
    * \param id: the identification number of the error
    *
    * \param alone: a boolean to know if the function is state alone or if it is used with other function
    */
    public Error GetError(int id, bool alone = true)
    {
        Error err = new Error();
        // Calls _net.IsConnected directly instead of this.IsConnected. That public method takes
        // the lock, and with alone false the caller already holds it, so it would never return.
        if (_net.IsConnected())
        {
            // alone false is the form every method here uses after reading a nonzero code while
            // still holding the lock. alone true is for callers outside any locked section.
            if (alone)
            {
                Lock();
                _net.SendCode(Codes.SC_GET_ERROR);

                _net.Send(BitConverter.GetBytes(id), true);

                err.datetime = _net.ReceiveString();
                err.type = _net.ReceiveString();
                err.text = _net.ReceiveString();
               
                Unlock();
            }
            else
            {
                _net.SendCode(Codes.SC_GET_ERROR);

				_net.Send(BitConverter.GetBytes(id), true);

                err.datetime = _net.ReceiveString();
                err.type = _net.ReceiveString();
                err.text = _net.ReceiveString();
            }
            // Runs only when the details were fetched. If the socket is down, error keeps its
            // value.
            error = 0;
        }
		else
			err.GetConnectionError();
		
		// Smart Control sends a single space for an empty type. It is turned into an empty string
		// so callers can test for "".
		if(err.type == " ")
			err.type = "";

        return err;
    }
    /*!
    * \brief Sets the auto exposure on or off.
    *
    * \param auto: Boolean value
    *             -True:  set auto exposure ON.
    *
    *             -False: set auto exposure OFF.
    *
    * \return an Error struct(See method 2.4).
    *
    * [Functionality of the function]
    * In Smart Control auto exposure is the recommanded functionality, this function allow the user to have the focus point of the exposure, genereally it's the center of the image. If the auto exposure need to stop or if the auto exposure is not enabled by default in the code, the user can call this function at maximum 30 seconds before using OneShot, as it's the maximum time for the camera to change the exposure. See SetExposure and GetExposure for further details.
    *
    * \code
    var err = sc.SetAutoExposure();
    err = sc.SetExposure(0.2f);
    var value = sc.GetExposure();
    * \endcode
    */
    public Error SetAutoExposure(bool auto = true)
    {
        Error err = new Error();

        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_AUTO_EXPOSURE);
            // The boolean is sent as the single byte BitConverter gives for it.
            _net.Send(BitConverter.GetBytes(auto), true);
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
            err.GetConnectionError();
        return err;
    }
    /*!
    * \brief Request the exposure of the camera
    *
    * \return Tuple containing an Error struct (See method 2.4) and the camera exposure.
    *
    * [Functionality of the function]
    * This function request the exposure value associated with the camera. If automatic exposure is not enabled, the exposure is calculated in reference to the whole image. The automatic exposure is focused in the center at the moment.
    *
    * \code
    var tuple1 = SC.GetExposure();
    var err = tuple1.Item1;
    var exposure = tuple1.Item2;
    * \endcode
    */
    public Tuple<Error, float> GetExposure()
    {
        Error err = new Error();
        float exposure = 0.0f;

        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_GET_EXPOSURE);
            error = _net.ReceiveInteger();
            // Read even when the status is nonzero, since the float is always sent.
            exposure = _net.ReceiveFloat();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
            err.GetConnectionError();

        return new Tuple<Error, float>(err, exposure);
    }

    /*!
    * \brief Request the change of the exposure of the camera
    *
    * \param value: A float value to send.
    *
    * \return Return an Error struct (See method 2.4).
    *
    * [Functionality of the function]
    * This function sends the exposure value to set to Smart Control. In the case of automatic exposure is set, the camera will reset it to automatic after certain amount of time (in seconds).
    *
    * \code
    var tuple1 = SC.GetExposure();
    var err = tuple1.Item1;
    var exposure = tuple1.Item2;
    exposure -= 0.1f;
    err = SC.SetExposure(exposure);
    tuple1 = SC.GetExposure();
    err = tuple1.Item1;
    exposure = tuple1.Item2;
    * \endcode
    */
    public Error SetExposure(float value)
    {
        Error err = new Error();
        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_SET_EXPOSURE);
            _net.Send(BitConverter.GetBytes(value), true);
            error = _net.ReceiveInteger();
            // The echoed exposure has to be read so the next request starts at the right place in
            // the stream. It is stored in the parameter only and never returned.
            value = _net.ReceiveFloat();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
            err.GetConnectionError();

        return err;
    }

    /*!
    * \brief Request the content of the log file
    *
    * \return Tuple containing an Error struct (See method 2.4) and the complete log file.
    *
    * [Functionality of the function]
    * Log file is maintened with a key time based write protocol. It is requestable with this function. User need to use CleanLog() to erase the file if needed.
    *
    * \code
    var tuple_error = sc.GetLog();
    var log_file_content = tuple_error.Item2;
    \endcode
    */
    public Tuple<Error, string> GetLog()
    {
        Error err = new Error();
        string ret;
        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_GET_LOG);
            // The whole log comes back as one string before the status integer.
            ret = _net.ReceiveString();
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
        {
            ret = " ";
            err.GetConnectionError();
        }
        return new Tuple<Error, string>(err, ret);
    }

    /*!
    * \brief Request Smart Control to reload camera library
    *
    * \return Return an Error struct (See method 2.4)
    *
    * [Functionality of the function]
    * This function can be useful if the software crashed and the user take note that the library of camera is loaded. One example is when the image display say 720x540 or if it stays black. This function also help if the camera stop working.
    *
    * \code
    var err = sc.LoadCameras();
    * \endcode
    */
    public Error LoadCameras()
    {
        Error err = new Error();

        if (IsConnected())
        {
            Lock();
            // Only a status integer follows.
            _net.SendCode(Codes.SC_LOAD_CAMERAS);
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
            err.GetConnectionError();
        return err;
    }

    /*!
    * \brief Allow the users to change the camera used in SC
    *
    * \return return an Error struct (See method 2.4).
    *
    * [Functionality of the function]
    * The id parameter is the number of camera that is connected on the computer. You can use GetNumberOfCameras to get this number. Usually most computer have only 1 camera, so you can set it to 0.
    *
    * \code
    var err = sc.ChangeCamera(0);
    * \endcode
    */
    public Error ChangeCamera(int id)
    {
        Error err = new Error();

        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_CHANGE_CAMERA);
            // The camera index follows the code as four raw int bytes.
            _net.Send(BitConverter.GetBytes(id), true);
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
            err.GetConnectionError();
        return err;
    }
    /*!
     * \brief Return the number of camera connected to the computer.
     *
     * \return A tuple containing the number of cameras and an Error struct (See method 2.4).
     *
     * [Functionality of the function]
     * Usefull for getting the camera_id used in ChangeCamera(int).
     *
     * \code
     var tuple = SC.GetNumberOfCameras();
     var err = tuple.Item1;
     var nb = tuple.Item2;
	 * \endcode
    */
    public Tuple<Error, int> GetNumberOfCameras()
    {
        Error err = new Error();
        int nb;
        if (IsConnected())
        {
            Lock();
            _net.SendCode(Codes.SC_GET_NUMBER_CAMERAS);
            // The camera count precedes the status integer in this reply.
            nb = _net.ReceiveInteger();
            error = _net.ReceiveInteger();
            if (error != 0)
                err = GetError(error, false);
            Unlock();
        }
        else
        {
            // -1 marks the disconnected case, since 0 is a valid camera count.
            nb = -1;
            err.GetConnectionError();
        }
        return new Tuple<Error, int>(err, nb);
    }
}
/*!
\page Wrapper C# SmartControl Wrapper class 
	Out of the three class declared inside of the wrapper file, we will go in detail in the SmartControl class. This class defines the entire connexion system, which is a TCP protocol based connexion. All of the functions of the SmartControl class are synchronous and use a lock.
	## Including the library in the project
	The bindings of the API are structured in a verbose way. If you are using the binaries, follow the instructions that are written in the zip. Then in visual studio, you can get access to the Smart_Control.NET_wrapper namespace. You would then use the syntax Smart_Control.NET_wrapper.SmartControl.

	\section sec_1 2. SmartControl class
	\subsection sec 2.1 SmartControl class attributes
	There is two attribute associated with the Smart Control class. Usually, you will be only using the first one, but the second one is an access for troubleshooting in case of a deadlock. The two attributes are declared as followed:
	- _locked: Boolean value
	- error: Integer value

	The second attribute allows the user to access the last error return value on the C++ side.
	\subsection sec 2.2 SmartControl class constructors
	There is two type of construct the user might be using. One constructor is when the user wants to use SC locally, the other constructor is used when the administrator use a server like function where different SC instances are managed in different computer. This functionality is still in beta stage ans still need some debugging. For further details, please read [How To Set Up SC Instance Server](SCInstanceServer.md).

	Constructors are declarated as followed:
	- SmartControl(): Default constructor, use localhost ip (127.0.0.1) as server ip
	- SmartControl(string ServerName): IP address of the computer running SC e.g "127.0.0.1"
	\subsection sec_ 2.3 SmartControl class methods
	For more details on the return value format and the function please refer to the [Python wrapper documentation](PythonWrapper.md):
	- void ForceUnlock()
	- void SetServerName(string ServerName)
	- bool Connect()
	- Error Disconnect()
	- Error DisconnectAndRemoveInstance()
	- void Reset()
	- bool IsConnected()
	- Tuple<Error,float> Ping()
	- Error CleanLog()
	- void Close()
	- void Kill()
	- Tuple<Error,string> GetOutput()
	- Tuple<Error,Image> Calibrate(int configuration_id, Bitmap bmp,float real_ROI_lenght, float real_ROI_width)
	- Error ActivateMetrology(int configuration_id)
	- Error DeleteMetrology(int configuration_id)
	- Error SetParameters(Parameters parameters)
	- Error ReadDXF(string dxf_path, bool stacking)
	- Error ResetDXFManager()
	- Tuple<Error,Image> Normalize(Bitmap bmp)
	- Tuple<Error, float> PxToMm(float value)
	- Tuple<Error,float> MmToPx(float value)
	- Error AddImage(Bitmap bmp)
	- Error NewLayer()
	- Tuple<Error,float,Image> FiberOrientation(Bitmap bmp, string name = " " , int center_x = 800, int center_y = 600, int radius = 600)
	- Tuple<Error,float,Boolean> FiberOrientationAndFOD(Bitmap bmp, string name = " " , int center_x = 800, int center_y = 600, int radius = 600)
	- Tuple<Error,float,Image> LocalFiberOrientation(Bitmap bmp)
	- Image GetPliesDetectionImage()
	- Tuple<Error,Image> GetDXFImage(string name = "ALL")
	- Tuple<Error,Ply[]> GetStackingPlies()
	- Tuple<Error, Ply[], Image> OneShotDetectionPly(Bitmap highly_contrasted_image)
	- Tuple<Error,Ply[]> GetDetectedPlies()
	- Tuple<Error,Dictionary<string, Position[]>> GetShootingPositions(int view_width = 115, int view_height = 80, int overlapping_area = 4600)
	- Error AddReference(string name, Bitmap bmp)
	- Error AddGapReference(string name, Bitmap bmp)
	- Tuple<Error,bool,Image> DetectFOD(string name, Bitmap bmp)
	- Tuple<Error,float[],Image> GetGap(string name, Bitmap bmp1, Bitmap bmp2, Bitmap bmp3, Bitmap bmp4)
	- Tuple<Error,float[],float[]> Edges(string name, Bitmap bmp1, Bitmap bmp2, Bitmap bmp3, Bitmap bmp4)
	- void StartGapServer()
	- void StartEdgesServer()
	- Image SendImageToGapServer(Image im1, Image im2)
	- Image SendImageToEdgesServer(Image im, Image im_ref, Image im_back)
	- Tuple<Error,Layer[], Image> StitchFolder(string path)
	- Tuple<Error,Image> StitchLayer()
	- Tuple<Error,Layer[]> GetReport(bool acquisition = false)
	- Tuple<Error,Layer[], Image> StopAcquisition()
	- Error StartAcquisition()
	- Tuple<Error,Image> AcquisitionImage()
	- Error GetError(int id, bool alone = true)
	- Error SetAutoExposure(bool auto = true)
	- Tuple<Error, float> GetExposure()
	- Error SetExposure(float value)
	- Tuple<Error,string> GetLog()
	- Error LoadCameras()
	- Error ChangeCamera(int id)
	- Tuple<Error, int> GetNumberOfCameras()
	All of the function in the SmartControl class are synchronous, with the lock mechanism: a function waits until the function currently running has completed. The good approach when multiple threads use the same socket is to let 1 entity handle the socket and have communication between thread and socket entity.
*/
