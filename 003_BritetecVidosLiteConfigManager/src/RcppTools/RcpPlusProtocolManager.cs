/*
 * Routes reads and writes of values addressed by "rcpp:" control ids to the cameras or devices of
 * an IO target. LoadValue and SaveValue both parse the id into an opcode and a number descriptor,
 * apply an optional index taken from the dynamic control, and then address either each camera or
 * each device. Per camera the number comes from GetNumDescForCamera; per device it comes from the
 * control or from the device's video coder for the stream. Loads over more than 100 targets are
 * split into lists read on parallel tasks that are awaited before returning, while saves always
 * run in one loop. GetRawValue returns the cached value text only when every device holds the same
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{

    public class RcpPlusProtocolManager : ProtocolManager
    {
        /// <summary>
        /// Opcodes of encoder profile settings. GetNumDescForCamera clears the low four bits of an
        /// opcode before looking it up here, and a match together with an external index puts the
        /// video coder id into the high byte of the number descriptor.
        /// </summary>
        private OpCode[] ProfilePresetCommands = new OpCode[]
        {
            RcppOpCodes.CONF_MPEG4_NAME_COLLECTION_r,
            RcppOpCodes.CONF_MPEG4_RESOLUTION_r,
            RcppOpCodes.CONF_MPEG4_BANDWIDTH_KBPS_r,
            RcppOpCodes.CONF_MPEG4_BANDWIDTH_KBPS_SOFT_LIMIT_r,
            RcppOpCodes.CONF_MPEG4_DEFAULTS_r,
            RcppOpCodes.CONF_MPEG4_RESOLUTION_r,
            RcppOpCodes.CONF_VIDEO_BITRATE_AVERAGING_PERIOD_r,
            RcppOpCodes.CONF_VIDEO_ENC_P_REF_LIST_SIZE_r,
            RcppOpCodes.CONF_VIDEO_QUALITY_r,
            RcppOpCodes.CONF_ADAPT_ENC_PROFILE_BITRATES_r,
            RcppOpCodes.CONF_ENC_PROFILE_BASIC_PARAMS_r,
            RcppOpCodes.CONF_ENC_PROFILE_PARAMS_r,
            RcppOpCodes.CONF_JPEG_BANDWIDTH_KBPS_r,
            RcppOpCodes.CONF_MPEG4_AVC_BITRATE_OPTIMIZATION_r,
            RcppOpCodes.CONF_MPEG4_AVC_CABAC_r,
            RcppOpCodes.CONF_MPEG4_AVC_CHROMA_QUANT_OFF_r,
            RcppOpCodes.CONF_MPEG4_AVC_CODING_MODE_r,
            RcppOpCodes.CONF_MPEG4_AVC_DEBLOCKING_ALPHA_r,
            RcppOpCodes.CONF_MPEG4_AVC_DEBLOCKING_BETA_r,
            RcppOpCodes.CONF_MPEG4_AVC_DEBLOCKING_ENABLE_r,
            RcppOpCodes.CONF_MPEG4_AVC_DELTA_IPQUANT_r,
            RcppOpCodes.CONF_MPEG4_AVC_GOP_STRUCTURE_r,
            RcppOpCodes.CONF_MPEG4_AVC_I_FRAME_QUANT_r,
            RcppOpCodes.CONF_MPEG4_AVC_P_FRAME_QUANT_r,
            RcppOpCodes.CONF_MPEG4_AVC_P_FRAME_QUANT_MIN_r,
            RcppOpCodes.CONF_MPEG4_AVC_QUANT_ADJ_REGION_1_r,
            RcppOpCodes.CONF_MPEG4_AVC_QUANT_ADJ_REGION_2_r,
            RcppOpCodes.CONF_MPEG4_FRAME_SKIP_RATIO_r,
            RcppOpCodes.CONF_MPEG4_INTRA_FRAME_DISTANCE_r
        };

        public RcpPlusProtocolManager(IResourceView resourceView) : base(resourceView) { }

        /// <summary>
        /// Prefix of every control id this manager handles; RcpPlusValue.GetCmd writes the same
        /// prefix.
        /// </summary>
        public override string Protocol
        {
            get { return "rcpp:"; }
        }

        public override void LoadValue(string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {

            // A null target means the manager's own Targets.
            if (ioTarget == null)
            {
                ioTarget = Targets;
            }
            uint opCode = 0;
            ushort controlNumDescr = 0;
            string parameter;
            int externalNumDesc = -1;

            // The id yields the opcode, the number descriptor and an optional parameter that
            // follows a 'p'; a malformed id is logged and nothing is read.
            if (!RcpPlusValue.ParseControlId(id, ref opCode, ref controlNumDescr, out parameter))
            {
                CmLog.Log(LoggingType.Error, "Error parsing opcode: " + id);
                return;
            }

            // Test if we have an externalNumDescr;
            externalNumDesc = GetIdIndex(dynControl);

            // If video lines, loop thru all cameras and read values
            if (IsVideoLineMode(vo, ioTarget, dynControl))
            {
                // Over 100 targets the reads are spread over tasks, never more lists than
                // processors; the Task variants still return only after every list is read.
                if (ioTarget.Cameras.Count() > 100)
                {
                    LoadForVideoLinesTask(ioTarget.Cameras, externalNumDesc, vo, opCode, controlNumDescr, parameter);
                }
                else
                {
                    LoadForVideoLines(ioTarget.Cameras, externalNumDesc, vo, opCode, controlNumDescr, parameter);
                }
            }
            else
            {
                // The number parsed from the id is passed on separately so LoadForDevices can
                // compare it with the number actually sent, even after an external index replaces
                // it.
                ushort prevNumDescr = controlNumDescr;

                // Otherwise read the current value for the device(s)
                if (ioTarget.Devices.Count() > 100)
                {
                    LoadForDevicesTask(ioTarget.Devices, externalNumDesc, vo, prevNumDescr, opCode, controlNumDescr, parameter);
                }
                else
                {
                    LoadForDevices(ioTarget.Devices, externalNumDesc, vo, prevNumDescr, opCode, controlNumDescr, parameter);
                }
            }
        }

        /// <summary>
        /// Works out the number descriptor sent for a camera. It starts with the camera ID,
        /// replaced by the external index when one is given. With a stream id the device maps
        /// camera and stream to a video coder id: for a profile preset opcode with an external
        /// index the coder id goes into the high byte, otherwise it replaces the number. Example:
        /// external index 1 and coder 5 give 1 | (5 &lt;&lt; 8) = 0x0501 = 1281; without an
        /// external index the result is 5.
        /// </summary>
        private ushort GetNumDescForCamera(Camera cam, ValueOptions vo, uint opCode, int externalNumDesc)
        {
            ushort numDescr = (ushort)(cam.ID);
            if (externalNumDesc >= 0) numDescr = (ushort)externalNumDesc;

            // If explicitly specified streamid, convert codernr to streamid
            if (vo.StreamID > 0)
            {
                // get video coder id for stream
                ushort vc = cam.Device.GetVideoCoderId((ushort)(cam.ID), vo.StreamID);

                // if compressor channel and preset opcode, or not camera, set numDescr to videoundercontrol
                if (ProfilePresetCommands.Contains((OpCode)(opCode & 0xfffffff0)) && externalNumDesc >= 0)
                {
                    numDescr = (ushort)(numDescr | ((int)(vc) << 8));
                }
                else
                {
                    numDescr = vc;
                }
            }
            return numDescr;
        }
        /// <summary>
        /// Reads the value for each camera through its parent device. A parameter containing
        /// "$line" has that token replaced by the camera ID and is then parsed from ASCII hex into
        /// bytes; any other parameter is passed on as the string itself.
        /// </summary>
        private void LoadForVideoLines(IEnumerable<ISubDevice> cameras, int externalNumDesc, ValueOptions vo, uint opCode, ushort numDescr, string parameter)
        {
            foreach (Camera cam in cameras)
            {
                // Store parameter
                object p = null;
                if (parameter != null)
                {
                    if (parameter.Contains("$line"))
                        p = Ut.ParseAsciiHexToByteArr(parameter.Replace("$line", string.Format("{0}", cam.ID)), 0, 0);
                    else
                        p = parameter;
                }

                if (cam != null)
                {
                    ushort numDescription = GetNumDescForCamera(cam, vo, opCode, externalNumDesc);

                    // Each read gets its own ValueOptions built from vo. The caller's CommandID is
                    // kept only if it is set and the number sent equals the number from the id;
                    // otherwise a command is built for the number actually sent.
                    ValueOptions vo2 = new ValueOptions(vo);
                    if (string.IsNullOrEmpty(vo2.CommandID) || numDescription != numDescr)
                        vo2.CommandID = RcpPlusValue.GetCmd(opCode, numDescription);
                    cam.Device.ReadDeviceValue((OpCode)opCode, numDescription, p, RcppDataType.POctet, vo2);
                }
            }
        }

        /// <summary>
        /// Splits the cameras into consecutive lists and reads each list on a task from
        /// DBTaskFactory. Example with 250 cameras and 8 processors: 250/8 rounds up to 32 per
        /// list, and 250/32 rounds up to 8 lists, seven of 32 and a last one of 26. An empty
        /// sequence gives 0 per list and therefore no tasks.
        /// </summary>
        private void LoadForVideoLinesTask(IEnumerable<ISubDevice> cameras, int externalNumDesc, ValueOptions vo, uint opCode, ushort numDescr, string parameter)
        {
            double cameraCount = cameras.Count();
            int cameraPerTask = Convert.ToInt32(Math.Ceiling(cameraCount / Environment.ProcessorCount));
            int numberOfTasks = (cameraPerTask == 0) ? 0 : Convert.ToInt32(Math.Ceiling(cameraCount / cameraPerTask));
            Task[] tasksForHeavyLoad = new Task[numberOfTasks];

            List<ISubDevice>[] partitions = new List<ISubDevice>[numberOfTasks];

            List<ISubDevice> temporaryList = new List<ISubDevice>();
            int taskNumber = 0;
            int deviceCount = 0;
            foreach (var password in cameras)
            {
                temporaryList.Add(password);
                deviceCount++;
                if (deviceCount == cameraPerTask)
                {
                    partitions[taskNumber++] = temporaryList;
                    temporaryList = new List<ISubDevice>();
                    deviceCount = 0;
                }
            }

            // Cameras that did not fill a whole list form the last list.
            if (deviceCount > 0)
            {
                partitions[taskNumber++] = temporaryList;
            }

            Task[] tasks = new Task[numberOfTasks];
            for (int i = 0; i < partitions.Count(); i++)
            {
                // Copying i gives each lambda its own index; a for-loop variable is shared, so
                // capturing it directly would let tasks see a later value.
                var currentTask = i;
                tasks[currentTask] = DBTaskFactory.Instance.Factory.StartNew(() => LoadForVideoLines(partitions[currentTask], externalNumDesc, vo, opCode, numDescr, parameter));
            }
            // Blocks until every list has been read; an exception thrown in a task surfaces here
            // wrapped in an AggregateException.
            Task.WaitAll(tasks);
        }

        /// <summary>
        /// Reads the value from each device. Once a non-negative external index is given, it
        /// replaces numDescr for this and all later devices; with a stream id the device maps that
        /// number to its video coder id. commandNumDescr is the number from the control id and
        /// decides whether vo's CommandID still fits.
        /// </summary>
        private void LoadForDevices(IEnumerable<IDevice> devices, int externalNumDesc, ValueOptions vo, ushort commandNumDescr, uint opCode, ushort numDescr, string parameter)
        {
            foreach (IDevice dev in devices)
            {
                // Override numdescr
                if (externalNumDesc != -1 && externalNumDesc >= 0)
                {
                    numDescr = (ushort)externalNumDesc;
                }

                // If explicitly specified streamid, convert codernr to streamid
                ushort numDescription = (vo.StreamID > 0) ? dev.GetVideoCoderId(numDescr, vo.StreamID) : numDescr;

                ValueOptions vo2 = new ValueOptions(vo);
                if (string.IsNullOrEmpty(vo2.CommandID) || commandNumDescr != numDescription)
                    vo2.CommandID = RcpPlusValue.GetCmd(opCode, numDescription);
                dev.ReadDeviceValue((OpCode)opCode, numDescription, parameter, RcppDataType.POctet, vo2);
            }
        }

        /// <summary>
        /// Same partitioning as LoadForVideoLinesTask, applied to devices, with each list handed to
        /// LoadForDevices.
        /// </summary>
        private void LoadForDevicesTask(IEnumerable<IDevice> devices, int externalNumDesc, ValueOptions vo, ushort commandNumDescr, uint opCode, ushort numDescr, string parameter)
        {
            double cameraCount = devices.Count();
            int cameraPerTask = Convert.ToInt32(Math.Ceiling(cameraCount / Environment.ProcessorCount));
            int numberOfTasks = (cameraPerTask == 0) ? 0 : Convert.ToInt32(Math.Ceiling(cameraCount / cameraPerTask));
            Task[] tasksForHeavyLoad = new Task[numberOfTasks];

            List<IDevice>[] partitions = new List<IDevice>[numberOfTasks];

            List<IDevice> temporaryList = new List<IDevice>();
            int taskNumber = 0;
            int deviceCount = 0;
            foreach (var password in devices)
            {
                temporaryList.Add(password);
                deviceCount++;
                if (deviceCount == cameraPerTask)
                {
                    partitions[taskNumber++] = temporaryList;
                    temporaryList = new List<IDevice>();
                    deviceCount = 0;
                }
            }

            if (deviceCount > 0)
            {
                partitions[taskNumber++] = temporaryList;
            }

            Task[] tasks = new Task[numberOfTasks];
            for (int i = 0; i < partitions.Count(); i++)
            {
                var currentTask = i;
                tasks[currentTask] = DBTaskFactory.Instance.Factory.StartNew(() => LoadForDevices(partitions[currentTask], externalNumDesc, vo, commandNumDescr, opCode, numDescr, parameter));
            }
            Task.WaitAll(tasks);
        }

        /// <summary>
        /// Writes a value to every camera or device of the target, one at a time. Addressing
        /// follows the load paths, but the opcode first gets its write bit, and the CommandID is
        /// always rebuilt from the opcode and the number actually sent.
        /// </summary>
        public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            if (ioTarget == null)
            {
                ioTarget = Targets;
            }

            uint opCode = 0;
            ushort numDescr = 0;
            int externalNumDesc = -1;

            // This overload reads no parameter part; a failed parse is logged inside
            // ParseControlId and the value is dropped.
            if (!RcpPlusValue.ParseControlId(id, ref opCode, ref numDescr))
            {
                return;
            }

            // Setting write bit
            opCode = RcppDevice.ConvertOpCodeToWriteRUint(opCode);

            // Test if we have an externalNumDescr;
            externalNumDesc = GetIdIndex(dynControl);

            // If video lines, loop thru all cameras and write values
            if (IsVideoLineMode(vo, ioTarget, dynControl))
            {
                foreach (Camera cam in ioTarget.Cameras)
                {
                    if (cam != null)
                    {
                        ushort numDescription = GetNumDescForCamera(cam, vo, opCode, externalNumDesc);
                        ValueOptions vo2 = new ValueOptions(vo);
                        vo2.CommandID = RcpPlusValue.GetCmd(opCode, numDescription);
                        cam.Device.WriteDeviceValue((OpCode)opCode, numDescription, val, vo2);
                    }
                }
            }
            else
            {      // Otherwise write the value for the device(s)
                foreach (IDevice dev in ioTarget.Devices)
                {
                    // Override numdescr
                    if (externalNumDesc != -1 && externalNumDesc >= 0)
                    {
                        numDescr = (ushort)externalNumDesc;
                    }

                    // If explicitly specified streamid, convert codernr to streamid
                    ushort numDescription = (vo.StreamID > 0) ? dev.GetVideoCoderId(numDescr, vo.StreamID) : numDescr;
                    ValueOptions vo2 = new ValueOptions(vo);
                    vo2.CommandID = RcpPlusValue.GetCmd(opCode, numDescription);
                    dev.WriteDeviceValue((OpCode)opCode, numDescription, val, vo2);
                }
            }
        }

        /// <summary>
        /// A null target makes the public SaveValue fall back to Targets.
        /// </summary>
        private void SaveValue(object val, string id, ValueOptions vo, IDynControl dynControl = null)
        {
            SaveValue(val, id, vo, null, dynControl);
        }

        /// <summary>
        /// Returns the value text shared by all devices of the target. It returns an empty string
        /// if any device has no cached value, if the values differ, or if the id does not parse
        /// while a stream id is set. Example: devices holding 5 and 5 give "5", while 5 and 7 give
        /// "". With no devices the result is "".
        /// </summary>
        public override string GetRawValue(string command, int StreamID, IIoTarget ioTarget, IDynControl dynControl)
        {
            string result = "";

            bool isFirst = true;
            string baseCommand = command;

            foreach (IDevice dev in ioTarget.Devices)
            {

                // If explicitly specified streamid, convert codernr to streamid
                if (StreamID > 0)
                {

                    uint opCode = 0;
                    ushort numDescr = 0;

                    bool parse = RcpPlusValue.ParseControlId(baseCommand, ref opCode, ref numDescr);

                    if (!parse) return "";

                    // command is rebuilt from the original id for each device, so every device
                    // converts the id as it was passed in.
                    command = ProtocolManagerTools.ConvertValueID(baseCommand, dev.GetVideoCoderId(numDescr, StreamID));
                }

                // An empty id, or an empty result from the stream conversion, gives an empty
                // result.
                if (command.Length == 0) return "";


                // Get device setting from arh
                RcpPlusValue val;
                // The cached value is found by tag code (the upper 16 bits of the opcode) and read
                // at the number that starts at index 14 of the id.
                val = dev.GetDeviceValue(RcpPlusValue.GetRcppTagCode(command));

                // If no value, return empty string
                if (val == null)
                    return "";

                if (isFirst)
                {
                    result = val.GetString(RcpPlusValue.GetRcppNumDescr(command));
                    isFirst = false;
                }
                else
                {

                    if (result != val.GetString(RcpPlusValue.GetRcppNumDescr(command)))
                    {
                        // Format does not match, return empty string
                        return "";
                    }
                }

            }

            return result;
        }
    }
}
